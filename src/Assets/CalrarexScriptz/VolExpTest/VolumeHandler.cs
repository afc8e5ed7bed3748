/*
 * Scales every AudioSource on this object by a saved volume for its volumeType. The volume is read
 * from the PlayerPrefs key "Volume" plus the type, with 0.5 as the default, and is applied again
 * on newVolumeEvent for the same type.
 */
using UnityEngine;

public class VolumeHandler : MonoBehaviour
{
    public int volumeType;

    AudioSource[] audioSources;
    float[] initVolumes;

    // Start is called before the first frame update
    void Start()
    {

        audioSources = GetComponents<AudioSource>();
        initVolumes = new float[audioSources.Length];
        float currentVol = PlayerPrefs.GetFloat("Volume" + volumeType, 0.5f);

        for (int i = 0; i < audioSources.Length; i++) {
            // Starting volumes are stored so each change multiplies from the base, not the last
            // scaled value: a base of 0.8 at 0.5 gives 0.4, then at 1.0 gives 0.8.
            initVolumes[i] = audioSources[i].volume;
            audioSources[i].volume = initVolumes[i] * currentVol;
        }

        CustomEventManager.current.newVolumeEvent += onNewVolume;

    }


    void onNewVolume(int volumeType, float newVal) {
        
        if (volumeType == this.volumeType) {
            for (int i = 0; i < audioSources.Length; i++) {
                audioSources[i].volume = initVolumes[i] * newVal;
            }
        }
    }

}
