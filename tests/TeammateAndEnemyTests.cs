/*
 * Exercises the AI and level objects: a teammate that answers pings, the platforms it rides,
 * camera-relative targets, enemy sight and shooting, patrolling drones and a turret. Helpers build
 * each object from bare components and set its public fields directly. The tests then run the host
 * for a number of frames and check positions, angles, rigidbody flags and audio. Teammate pings
 * are raised through the CustomEventManager.current delegates rather than player input.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static Level;
using static Scenes;
using static UnityEngine.Engine;

public class TeammateAndEnemyTests
{
    static T Place<T>(string name, Vector3 position, Transform parent = null) where T : Component =>
        Make(name, position, parent).AddComponent<T>();

    /// <summary>
    /// Three waypoints at z 0, 4 and 8 on the given x and height.
    /// </summary>
    static Transform[] Waypoints(float x, float y) => new[] { 0, 4, 8 }.Select(z => Make("W", new Vector3(x, y, z)).transform).ToArray();

    static TeammateController Teammate(Vector3 position, Transform leader)
    {
        var mate = Place<TeammateController>("Teammate", position);
        Box(mate.gameObject, Vector3.one);
        // A kinematic body keeps physics from pushing the teammate about.
        mate.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        mate.pathFinding = mate.gameObject.AddComponent<NavMeshAgent>();
        mate.p1Transform = leader;
        return mate;
    }

    // The teammate follows the player every 2 s, goes where pinged, freezes what it is pinged at, and follows again.
    [Fact]
    public void TeammateAnswersPings()
    {
        TeammateController mate = null;
        FlyingDrone a = null, b = null;
        Host(() =>
        {
            a = Drone("A", new Vector3(0, 1.5f, 8));
            b = Drone("B", new Vector3(8, 1.5f, 0));
            mate = Teammate(new Vector3(4, 1, -4), Make("Leader", new Vector3(0, 1, 0)).transform);
        });
        var events = CustomEventManager.current;
        Frame(100);
        // After 100 frames the teammate has not yet moved; 40 more bring it within 5 units of the
        // leader at the origin.
        Near(new Vector3(4, 1, -4), mate.transform.position);
        Frame(40);
        Assert.True(mate.transform.position.magnitude < 5, mate.transform.position.ToString());

        var at = mate.transform.position;
        events.onFreezeThisPing(true, new Vector3(0, 1.5f, 7.5f));
        // A freeze ping turns the teammate toward the pinged point, here A's near face at z 7.5,
        // and freezes the drone there.
        Assert.Equal(Quaternion.LookRotation(new Vector3(0, 1.5f, 7.5f) - at).eulerAngles.y, mate.transform.eulerAngles.y, 1);
        Assert.True(a.GetComponent<Rigidbody>().useGravity);
        events.onFreezeThisPing(true, new Vector3(7.5f, 1.5f, 0));
        // Freezing B thaws A, so only one target is frozen at a time.
        Assert.Equal((false, true), (a.GetComponent<Rigidbody>().useGravity, b.GetComponent<Rigidbody>().useGravity));

        events.onMoveHerePing(true, new Vector3(-5, 1, 5));
        // Generous frame counts give the NavMeshAgent time to reach the pinged point, and later
        // the leader.
        Frame(300);
        Near(new Vector3(-5, 1, 5), mate.transform.position);
        events.onFollowMePing(true, Vector3.zero);
        Frame(150);
        Near(new Vector3(0, 1, 0), mate.transform.position);
    }

    // From a PlatformTrigger it boards each listed platform at its get-on waypoint and leaves the last for the goal.
    [Fact]
    public void TeammateRidesPlatformsToTheGoal()
    {
        TeammateController mate = null;
        GameObject goal = null;
        Platform Lift(int id, float x, float speed)
        {
            var lift = Place<Platform>("Lift" + id, Vector3.zero);
            lift.platformObject = Make("Deck", new Vector3(x, 0.5f, 0)).transform;
            // Each deck runs between z 0 and z 4 at its own x, waiting 1 s at each end; speed and
            // ID differ per lift.
            lift.waypoints = Waypoints(x, 0.5f).Take(2).ToArray();
            (lift.delayAtWaypointSecs, lift.speed, lift.ID) = (new[] { 1f, 1f }, speed, id);
            return lift;
        }
        Host(() =>
        {
            Lift(1, 20, 4);
            Lift(2, 30, 2);
            goal = Make("Goal", new Vector3(40, 1, 0));
            var trigger = Place<PlatformTrigger>("Trigger", new Vector3(16, 1, 0));
            trigger.tag = "PlatformTrigger";
            // The trigger lists lifts 1 then 2, boarding each at waypoint index 1 (z 4), leaving
            // at index 0 (z 0), and then heading for the goal.
            Box(trigger.gameObject, new Vector3(2, 2, 2), true);
            (trigger.goalTrigger, trigger.PlatformIDs, trigger.getOnWaypoints, trigger.getOffWaypoints) = (goal, new[] { 1, 2 }, new[] { 1, 1 }, new[] { 0, 0 });
            mate = Teammate(new Vector3(14, 1, 0), null);
        });
        CustomEventManager.current.onMoveHerePing(true, new Vector3(16, 1, 0));
        Frame(64);
        // (20, 1, 4) is on lift 1's deck at its get-on waypoint, half a unit above the deck.
        Near(new Vector3(20, 1, 4), mate.transform.position);
        Frame(62);
        // Next the teammate is on lift 2's deck at its get-on waypoint.
        Near(new Vector3(30, 1, 4), mate.transform.position);
        Frame(200);
        Near(goal.transform.position, mate.transform.position);
        Frame(300);
        // Checked again later to show the teammate stays at the goal instead of riding again.
        Near(goal.transform.position, mate.transform.position);
    }

    // Camera targets keep their offset from the player, turned to the camera's bearing on the player.
    [Fact]
    public void CameraTargetsTurnWithTheCamera()
    {
        Transform player = null, cam = null, target = null, volume = null;
        Host(() =>
        {
            player = Make("P", new Vector3(1, 1, 1)).transform;
            cam = Make("Cam", new Vector3(1, 5, -9)).transform;
            cam.gameObject.tag = "PlayerCam";
            target = Place<CameraTargetControl>("Target", new Vector3(1, 2, 4)).transform;
            // The target's offset from the player is (0, 1, 3) and the volume's (0, 0.5, 2); with
            // the camera at (1, 5, -9) the bearing on the player is +z, so neither moves at first.
            target.GetComponent<CameraTargetControl>().playerTrans = player;
            volume = Place<InteractVolumeControl>("Volume", new Vector3(1, 1.5f, 3)).transform;
            volume.GetComponent<InteractVolumeControl>().playerTrans = player;
        });
        Near(new Vector3(1, 2, 4), target.position);
        cam.position = new Vector3(-9, 5, 1);
        Frame();
        // The camera at (-9, 5, 1) bears +x on the player, turning the offsets 90°: (0, 1, 3)
        // becomes (3, 1, 0), giving (4, 2, 1); (0, 0.5, 2) becomes (2, 0.5, 0), giving (3, 1.5,
        // 1).
        Near(new Vector3(4, 2, 1), target.position);
        Near(new Vector3(3, 1.5f, 1), volume.position);
        Assert.Equal(90, volume.eulerAngles.y, 1);
    }

    static EnemySight Enemy(Vector3 position, bool freezable)
    {
        var sight = Solid("Enemy", position, "Enemy").AddComponent<EnemySight>();
        var e = sight.gameObject;
        // Turned 180°, the enemy faces -z, toward the player's spawn.
        e.transform.rotation = Quaternion.Euler(0, 180, 0);
        (sight.audioSrc = Audio(e)).loop = true;
        // Sight rays look for the player layer and are blocked by the wall layer.
        sight.visionPoint = sight.particleStart = e.transform;
        (sight.targetLayerMask, sight.raycastObstacleMask) = (1 << PlayerLayer, 1 << WallLayer);
        sight.visionParticles = e.AddComponent<ParticleSystem>();
        // EnemySightSetup and the sight share one spot light.
        e.AddComponent<EnemySightSetup>().l = sight.spotLight = e.AddComponent<Light>();
        e.GetComponent<EnemySightSetup>().s = sight;
        sight.linePrefab = Prefab("Laser").AddComponent<LineRenderer>();
        // Sight reaches 15 units over a 60° cone, and a player seen for 1 s is shot.
        sight.particlePathObject = Prefab("Bullet").AddComponent<ParticleSystem>();
        (sight.maxViewDistance, sight.fieldOfViewDegree, sight.timeToShoot, sight.freezable, sight.lineSpeed) = (15, 60, 1, freezable, 60);
        Place<ParticleSystem>("Indicator", Vector3.zero, e.transform).gameObject.AddComponent<IndicatorModifier>().sight = sight;
        return sight;
    }

    // An enemy sees a player in its cone and range, not through a wall or behind itself; it sounds, lasers it
    // and after timeToShoot sends it back to spawn; frozen (when freezable) its laser, particles and light go off.
    [Fact]
    public void EnemySeesShootsAndFreezes()
    {
        EnemySight sight = null, steady = null;
        var p = Host(() =>
        {
            sight = Enemy(new Vector3(0, 1, 10), true);
            steady = Enemy(new Vector3(50, 1, 10), false);
            // The wall at z 7 stands between the enemy at z 10 and the spawn at the origin, hiding
            // the player at first.
            Box(Make("Wall", new Vector3(0, 1, 7)), new Vector3(2, 3, 0.2f)).gameObject.layer = WallLayer;
        });
        var laser = GameObject.Find("Laser(Clone)").GetComponent<LineRenderer>();
        var cone = sight.transform.Find("Indicator").GetComponent<ParticleSystem>().shape;
        Frame();
        // The light and the indicator cone take the 60° field of view, and the cone's length takes
        // the 15-unit range.
        Assert.Equal((60f, 60f, 15f), (sight.spotLight.spotAngle, cone.angle, cone.length));
        var sweep = laser.GetPosition(1);
        Frame(5);
        // With no target the laser end keeps sweeping and no alarm plays.
        Assert.NotEqual(sweep, laser.GetPosition(1));
        Assert.False(sight.audioSrc.isPlaying);

        // From the enemy, (3, 1, 4) lies at (3, 0, -6): 26.6° off its facing, inside the 30°
        // half-cone, 6.7 away, and the line crosses z 7 at x 1.5, past the wall's half-width of 1.
        p.transform.position = new Vector3(3, 1, 4);
        Frame(30);
        Assert.True(sight.audioSrc.isPlaying);
        Near(p.transform.position, laser.GetPosition(1));
        Assert.Null(GameObject.Find("Bullet(Clone)"));
        // After timeToShoot a bullet is spawned, the player is back at spawn and the alarm stops.
        Frame(33);
        Assert.NotNull(GameObject.Find("Bullet(Clone)"));
        Near(new Vector3(0, 1, 0), p.transform.position);
        Assert.False(sight.audioSrc.isPlaying);

        // z 13 is behind the enemy, which faces -z, so 90 frames pass without a sighting.
        p.transform.position = new Vector3(0, 1, 13);
        Frame(90);
        Assert.False(sight.audioSrc.isPlaying);
        Near(new Vector3(0, 1, 13), p.transform.position, 0.1f);

        // Only the freezable enemy turns off its laser, particles and light; steady keeps its
        // light on.
        sight.freeze();
        steady.freeze();
        Assert.False(laser.enabled || sight.visionParticles.isPlaying || sight.spotLight.enabled);
        Assert.True(steady.spotLight.enabled);
        sight.unfreeze();
        Assert.True(laser.enabled && sight.visionParticles.isPlaying && sight.spotLight.enabled);
    }

    // Drones patrol their waypoints back and forth, turning while they wait; frozen they stop, the flying one falls.
    [Fact]
    public void DronesPatrolAndFreeze()
    {
        FlyingDrone fly = null;
        TankDrone tank = null;
        Host(() =>
        {
            // The flier patrols x 10 at height 3 with waits of 0.5, 0.25 and 0.75 s at speed 4;
            // the tank uses the same waits along x -10.
            fly = Drone("Fly", new Vector3(10, 3, 0));
            (fly.waypoints, fly.delayAtWaypointSecs, fly.speed, fly.volume) = (Waypoints(10, 3), new[] { 0.5f, 0.25f, 0.75f }, 4, 0.7f);
            tank = Solid("Tank", new Vector3(-10, 0.5f, 0)).AddComponent<TankDrone>();
            (tank.waypoints, tank.delayAtWaypointSecs, tank.speed, tank.volume) = (Waypoints(-10, 0.5f), fly.delayAtWaypointSecs, 4, 0.7f);
            // One AudioSource serves all four tank sounds, so notMoving reflects any of them.
            tank.moving = tank.rotating = tank.notMoving = tank.startStop = Audio(tank.gameObject);
            fly.transform.rotation = tank.transform.rotation = Quaternion.Euler(0, 90, 0);
        });
        Frame(60);
        // Both start turned to +x; after 60 frames each faces +z, toward its next waypoint.
        Near(Vector3.forward, fly.transform.forward);
        Near(Vector3.forward, tank.transform.forward);
        Assert.True(fly.moving.isPlaying);
        Assert.Equal(0.7f, fly.moving.volume);
        Frame(135);
        Near(new Vector3(10, 3, 8), fly.transform.position, 0.3f);
        Near(new Vector3(-10, 0.5f, 8), tank.transform.position, 0.3f);
        var facing = fly.transform.eulerAngles.y;
        Frame(10);
        // While waiting at z 8 the flier keeps turning, so its heading changes within 10 frames.
        Assert.NotEqual(facing, fly.transform.eulerAngles.y);
        Frame(80);
        // From z 8 they head back to z 4 rather than jumping to z 0, so the patrol goes back and
        // forth.
        Near(new Vector3(10, 3, 4), fly.transform.position, 0.3f);
        Near(new Vector3(-10, 0.5f, 4), tank.transform.position, 0.3f);

        fly.freeze();
        tank.freeze();
        var stopped = tank.transform.position;
        Frame(60);
        // Frozen, the flier falls to y 0.5 and its rotor stops, while the tank holds its place.
        Assert.Equal(0.5f, fly.transform.position.y, 1);
        Assert.Equal(0f, fly.animator.GetFloat("RotorSpeed"));
        Assert.True(fly.notMoving.isPlaying || tank.notMoving.isPlaying);
        Near(stopped, tank.transform.position, 0.001f);
        fly.unfreeze();
        tank.unfreeze();
        Frame(30);
        // Thawed, the flier is kinematic without gravity again, and the tank moves on toward lower
        // z.
        Assert.Equal((false, true), (fly.GetComponent<Rigidbody>().useGravity, fly.GetComponent<Rigidbody>().isKinematic));
        Assert.True(tank.transform.position.z < stopped.z - 1);
    }

    // The turret turns toward "Player" while it is in the detection cone and not in the shooting cone.
    [Fact]
    public void TurretTurnsOnlyWhileDetecting()
    {
        shootAtPlayer turret = null;
        Transform player = null;
        Host(() =>
        {
            player = Solid("Player", new Vector3(6, 1, 6), "Player", true).transform;
            player.GetComponent<Rigidbody>().isKinematic = true;
            turret = Place<shootAtPlayer>("Turret", new Vector3(0, 1, 0));
            turret.rotateSpeed = 90;
            turret.detectionCone = Place<VolumeTracker>("Detect", Vector3.zero, turret.transform);
            Box(turret.detectionCone.gameObject, new Vector3(20, 4, 20), true);
            turret.shootingCone = Place<VolumeTracker>("Shoot", Vector3.zero, turret.transform);
            Box(turret.shootingCone.gameObject, new Vector3(2, 2, 2), true);
        });
        Frame(13);
        // The player at (6, 1, 6) bears 45° from the turret; after 13 frames the turret is halfway
        // there.
        Assert.Equal(22.5f, turret.transform.eulerAngles.y, 0);
        Frame(30);
        // Turning stops at the bearing instead of overshooting.
        Assert.Equal(45, turret.transform.eulerAngles.y, 1);
        // (-0.5, 1, 0.5) is inside the 2-unit shooting box, so the turret holds 45° although the
        // player now bears -45°.
        player.position = new Vector3(-0.5f, 1, 0.5f);
        Frame(30);
        Assert.Equal(45, turret.transform.eulerAngles.y, 1);
        // x -30 is outside the 20-unit detection box, which ends at x -10, so the turret stays
        // still.
        player.position = new Vector3(-30, 1, 0);
        Frame(30);
        Assert.Equal(45, turret.transform.eulerAngles.y, 1);
    }
}
