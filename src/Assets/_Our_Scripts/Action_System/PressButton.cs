using UnityEngine;

// The PressButton class:
//      + Is a component that is to be attached to any
//        gameobject that has a button (physical or virtual)
public class PressButton : ObjectAction
{
    public enum ButtonType {Error, Toggle, Activate, Unactivate}

    public Connector connection;
    public ButtonType type;
    public AudioClip pressSound1, pressSound2, pressSound3;

    /// <summary>
    /// Pressing the button is the activate call; type picks which call goes to the connection.
    /// </summary>
    public override void activate()
    {
        switch (type)
        {
            case ButtonType.Toggle:
                connection.toggle();
                break;

            case ButtonType.Activate:
                connection.activate();
                break;

            case ButtonType.Unactivate:
                connection.unactivate();
                break;

            // Error is the default enum value, so an unset type lands here and still plays the
            // press sound.
            case ButtonType.Error: default:
                Debug.LogError("Invalid Button Type");
                break;
        }

        PlayButtonPressedSound();
    }

    public override void toggle()
    {
    }

    public override void unactivate()
    {
    }

    // All other function go here, in this case all functions below
    // are methods used to control the feedback of the button
    // being activated
    public void PlayButtonPressedSound()
    {
        AudioSource audio = GetComponent<AudioSource>();
        // Int Random.Range excludes the max: rand is 0, 1 or 2, each one third.
        int rand = Random.Range(0, 3);
        if (rand < 1)
        {
            audio.PlayOneShot(pressSound1, 0.65f);
            return;
        }
        if (rand < 2)
        {
            audio.PlayOneShot(pressSound2, 0.65f);
            return;
        }
        audio.PlayOneShot(pressSound3, 0.65f);       
    }
}
