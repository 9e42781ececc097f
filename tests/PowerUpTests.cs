/*
 * Tests the power meter, the crystal givers, the power draw tables and the effect of each power on
 * cars in a desert campaign race, plus how collisions are sorted and how skins and car visuals
 * follow the car. Race starts a campaign host at a chosen difficulty; Equip fills a car's meter
 * and sets its power directly, and Use has the player fire it through the HUD button. Place moves
 * cars to set spots on the start straight, and Until steps frames until a condition holds.
 * FixedSteps counts physics steps, so a test can wait for the step that handles a hit it sent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static VehicleCollision.CollisionType;

public class PowerUpTests
{
    const string Hud = "AppState/Campaign/Race", Stick = Hud + "/Steering/Joystick";
    static GameObject Player => MainScene.Proxy.LocalVehicle;
    static GameObject[] Bots => Object.FindObjectsOfType<AIControl>().Select(a => a.gameObject).ToArray();
    static Rigidbody Body(GameObject car) => car.GetComponent<Rigidbody>();
    /// <summary>
    /// Returns the first loaded object of the type, or null when there is none, which the Until
    /// conditions use to see that a power object has been destroyed.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    // A desert race against the difficulty's bots, counting down (the cars stand) until 5.2 s.
    static TestHost Race(float wait = 1.2f, string difficulty = "Easy")
    {
        var h = TestHost.Campaign(2);
        h.StartDesert(wait, difficulty);
        return h;
    }

    // A full meter with the named power equipped in place of the drawn one.
    static VehiclePower Equip(GameObject car, string id)
    {
        var power = car.GetComponent<VehiclePower>();
        power.PowerCrystalGathered = 1f;
        // Setting PowerIsReady draws a new power, so EquipedPower is assigned after it; in the
        // other order the draw would replace the chosen power.
        power.PowerIsReady = true;
        power.EquipedPower = GameAssets.Powers.PowersComp.Powers.Find(p => p.ID == id);
        return power;
    }

    static string Use(TestHost h, string id)
    {
        Equip(Player, id);
        // A short wait lets a frame pass before the button is pressed, and the returned dump shows
        // what the press attached to the player's car.
        return h.Run("wait 0.02", "down " + Hud + "/Power/PowerButton", "show " + Player.name);
    }

    static void Until(TestHost h, System.Func<bool> done)
    {
        // Gives up after 300 zero-length waits without failing, so the assert that follows reports
        // the failure.
        for (int i = 0; i < 300 && !done(); i++) h.Run("wait 0");
    }

    /// <summary>
    /// Adds how far the up axis and the forward axis have turned, so the identity gives 0 and any
    /// tilt or yaw gives a positive number.
    /// </summary>
    static float Turned(Quaternion q) => Vector3.Angle(q * Vector3.up, Vector3.up) + Vector3.Angle(q * Vector3.forward, Vector3.forward);

    /// <summary>
    /// Moves a car to x on the start straight, 0.3 above the ground, at z -7.5 unless another z is
    /// given.
    /// </summary>
    static GameObject Place(GameObject car, float x, float z = -7.5f)
    {
        car.transform.position = new Vector3(x, 0.3f, z);
        return car;
    }

    [Fact]
    public void MeterFillsFromCrystalsAndDriftingThenShowsThePowerOnTheButton()
    {
        var h = Race(5.2f);
        var power = Player.GetComponent<VehiclePower>();
        // Steering slightly off straight for 1.3 s picks up a crystal, which leaves one giver
        // depleted and the meter between 0.2 and 0.3.
        Assert.Contains("Charging", h.Run("down " + Stick, "drag " + Stick + " 100 17", "wait 1.3", "show " + Hud + "/Power"));
        Assert.Contains(Object.FindObjectsOfType<PowerGiver>(), g => g.CurrentReadyState == PowerGiver.WroomState.Depleted);
        Assert.InRange(power.PowerCrystalGathered, 0.2f, 0.3f);
        // A full meter shows the drawn power's ID on the button.
        power.PowerCrystalGathered = 0.99f; // the rest from drifting
        var hud = h.Run("wait 1", "show " + Hud + "/Power");
        Assert.Contains("PowerButton <" + power.EquipedPower.ID + ">", hud);
    }

    [Fact]
    public void CrystalsGiveAFifthWhenReadyATenthWhileGrowingAndNothingWhenDepleted()
    {
        var h = Race();
        var giver = Find<PowerGiver>();
        var size = giver.transform.localScale;
        // Tuple elements are evaluated left to right: a ready giver gives 0.2, a second call on
        // the now depleted giver gives 0, and its scale has dropped to zero.
        Assert.Equal((0.2f, 0f, Vector3.zero), (giver.ReceivePower(), giver.ReceivePower(), giver.transform.localScale));
        h.Run("wait 5.1");
        // About five seconds later the giver is regrowing and gives only 0.1; about eight seconds
        // after that it is ready again, at full size, with its particles playing.
        Assert.Equal((PowerGiver.WroomState.Growing, 0.1f), (giver.CurrentReadyState, giver.ReceivePower()));
        h.Run("wait 8.2");
        Assert.True(giver.CurrentReadyState == PowerGiver.WroomState.Ready && giver.ReadyParticles.isPlaying);
        Assert.Equal(size, giver.transform.localScale);
    }

    [Fact]
    public void PowersAreDrawnFromTheTablesByVehicleCountAndPlace()
    {
        Race(1.2f, "Hard");
        var power = Player.GetComponent<VehiclePower>();
        // Each row gives the set of powers allowed at a race place on Hard; the drawn IDs must
        // match it exactly.
        foreach (var (place, allowed) in new[] { (1, "EMPBomb Shield SpeedBoost"), (2, "EMPBomb ForwardAreaSlower HookAttack ProjectileKnockUpAttack Shield SpeedBoost"), (4, "ForwardAreaSlower HookAttack ProjectileKnockUpAttack Shield SpeedBoost") })
        {
            Player.GetComponent<VehicleLapProgress>().CurrentRacePosition = place;
            // Every assignment of PowerIsReady = true draws again; 60 draws collect the distinct
            // IDs, sorted, to compare with the table.
            Assert.Equal(allowed, string.Join(" ", Enumerable.Range(0, 60).Select(_ => { power.PowerIsReady = true; return power.EquipedPower.ID; }).Distinct().OrderBy(id => id)));
        }
        Player.GetComponent<VehicleLapProgress>().CurrentRacePosition = 5;   // no table entry: nothing new is drawn
        var before = power.EquipedPower;
        power.PowerIsReady = true;
        Assert.Same(before, power.EquipedPower);
    }

    [Fact]
    public void SpeedBoostSpeedsTheCarForTwoSecondsAndShieldGuardsForThree()
    {
        var h = Race(5.2f);
        // Drives for one second and records the speed, so the boost can be measured against it.
        h.Run("down " + Stick, "drag " + Stick + " 100 0", "wait 1");
        float speed = Body(Player).velocity.magnitude;
        Assert.Contains("SpeedBoost(Clone)", Use(h, "SpeedBoost"));
        h.Run("wait 0.5");
        Assert.True(Body(Player).velocity.magnitude > speed + 3f);
        // 0.5 + 1.6 = 2.1 s is past the boost's two seconds, so its object has gone; the shield
        // goes after 3.1 s.
        Assert.DoesNotContain("SpeedBoost", h.Run("wait 1.6", "show " + Player.name));
        Assert.Contains("Shield(Clone)", Use(h, "Shield"));
        Assert.DoesNotContain("Shield", h.Run("wait 3.1", "show " + Player.name));
    }

    [Fact]
    public void BombLeftBehindStopsTheCarThatRunsIntoItAndTheSlowerPushesBackCarsAhead()
    {
        var h = Race();
        // The bot starts behind the player at x -6.5, and the bomb is left unparented at x -5,
        // between the two cars.
        var bot = Place(Bots[0], -6.5f);
        Use(h, "EMPBomb");
        var bomb = Find<EMPBomb>();
        Assert.Equal((null, -5f), (bomb.transform.parent, bomb.transform.position.x));
        // Driving the bot forward at 5 carries it into the bomb, which stops it and spawns the
        // impact effect.
        Body(bot).velocity = Vector3.right * 5f;
        Until(h, () => !bomb);
        Assert.True(Body(bot).velocity.magnitude < 0.1f && GameObject.Find("EMPImpact(Clone)"));

        // A bot 2 units ahead is pushed back along negative x by the slower, while the player's
        // own speed along x stays near zero.
        Place(bot, 2f);
        Use(h, "ForwardAreaSlower");
        h.Run("wait 0.3");
        Assert.True(Body(bot).velocity.x < -0.5f && Mathf.Abs(Body(Player).velocity.x) < 0.1f);

        // A bomb whose user is gone goes too, and its placed loop with it.
        Use(h, "EMPBomb");
        Object.Destroy(Player);
        h.Run("wait 0.1");
        Assert.False(Find<EMPBomb>());
        // Asks FMOD for the live instances of the placed-loop event; an empty list means the loop
        // was released along with the bomb.
        FMODUnity.RuntimeManager.GetEventDescription("event:/Alerts, Announcements, Stingers/PowerUps/EMP_placed_loop").getInstanceList(out var loops);
        Assert.Empty(loops);
    }

    [Fact]
    public void ProjectileRisesThenHomesOnTheNearestCarAheadAndKnocksUpTheCarsNearIt()
    {
        var h = Race(0.2f, "Normal");
        var bots = Bots;
        // bots[0], at x 6, is the nearest car ahead, and bots[1], at x 7, lies close beside its
        // path, so both are inside the blast.
        Place(bots[0], 6f);
        Place(bots[1], 7f, -5.5f);
        Use(h, "ProjectileKnockUpAttack");
        var projectile = Find<ProjectileKnockUpAttack>();
        h.Run("wait 1.5");
        // After 1.5 s the projectile has climbed above y 5 and has locked onto the nearest car
        // ahead.
        Assert.True(projectile.Target == bots[0] && projectile.transform.position.y > 5f);
        Until(h, () => !projectile);
        h.Run("wait 0.05");
        // Both bots are thrown upward by more than 2, while the player, far from the hit, is not.
        Assert.True(bots.All(b => Body(b).velocity.y > 2f) && Body(Player).velocity.y < 0.5f);
    }

    [Fact]
    public void HookPullsTheCarTowardTheCarAheadAndHoldsThatCarUntilClose()
    {
        var h = Race(1.2f, "Hard");
        // The nearest of the cars ahead is hooked (the first listed here); the third is behind.
        var ahead = ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles.Where(v => v != Player).ToList();
        // The hooked bot's drive force is 0 while it is held; once the hook has ended, after 2.5
        // s, the force is back to 6.
        var bot = Place(ahead[0], 4f).GetComponent<VehicleDrive>();
        Place(ahead[1], 8f);
        Place(ahead[2], -8f);
        Assert.Contains("HookAttack(Clone)", Use(h, "HookAttack"));
        h.Run("wait 1");
        // The hook pulls the player forward along x toward the hooked car.
        Assert.True(bot.DriveForce == 0f && Body(Player).velocity.x > 1f);
        h.Run("wait 1.5");
        Assert.True(!Find<HookAttack>() && bot.DriveForce == 6f);
    }

    [Fact]
    public void ShieldedCarsAreSparedByTheBombTheSlowerAndTheProjectile()
    {
        var h = Race(0.2f);
        var bot = Bots[0];
        // The shield is used at once and made indestructible, so it lasts through all three
        // attacks.
        Equip(bot, "Shield").UsePower();
        bot.GetComponentInChildren<Shield>().Indestructable = true;
        Place(bot, -6.5f);
        Use(h, "EMPBomb");
        Body(bot).velocity = Vector3.right * 5f;
        h.Run("wait 0.3");
        // The bomb is used up, but the shielded bot keeps its speed.
        Assert.True(!Find<EMPBomb>() && Body(bot).velocity.x > 1f);

        Place(bot, 2f);
        Body(bot).velocity = Vector3.zero;
        Use(h, "ForwardAreaSlower");
        h.Run("wait 0.3");
        // A precision of 1 compares to one decimal place, so the slower leaves the bot's x speed
        // at zero.
        Assert.Equal(0f, Body(bot).velocity.x, 1);

        Use(h, "ProjectileKnockUpAttack");
        var projectile = Find<ProjectileKnockUpAttack>();
        Until(h, () => !projectile);
        h.Run("wait 0.05");
        // The projectile lands without throwing the shielded bot upward.
        Assert.True(Body(bot).velocity.y < 0.5f);
    }

    [Fact]
    public void BotsBoostAndBombAtOnceShieldFromASlowerOrAfterTenSecondsAndSlowCarsCloseAhead()
    {
        var h = Race(0.2f);
        var bot = Bots[0];
        var power = Equip(bot, "SpeedBoost");
        // A bot fires a boost or a bomb as soon as it is equipped; 0.05 s later both objects
        // exist.
        h.Run("wait 0.05");
        bot.transform.rotation = Quaternion.Euler(0f, 225f, 0f); // in a turn: the bomb lies off the bot's back corner
        Equip(bot, "EMPBomb");
        h.Run("wait 0.05");
        Assert.True(bot.GetComponentInChildren<SpeedBoost>() && Find<EMPBomb>());

        Equip(bot, "Shield");
        h.Run("wait 0.3");
        // A bot holds a shield instead of using it at once.
        Assert.NotNull(power.EquipedPower);
        Place(Player, -3f, -6.5f);
        // Here the player is placed beside the bot and fires a slower, and the bot answers by
        // raising its shield.
        Use(h, "ForwardAreaSlower");
        Assert.NotNull(bot.GetComponentInChildren<Shield>());

        Equip(bot, "ForwardAreaSlower");
        h.Run("wait 0.5");
        // A bot also keeps a slower until a car is close in front of it; with the player placed 3
        // units ahead of it, the slower is fired.
        Assert.NotNull(power.EquipedPower);
        Player.transform.position = bot.transform.position + bot.transform.forward * 3f;
        h.Run("wait 0.05");
        Assert.NotNull(bot.GetComponentInChildren<ForwardAreaSlower>());

        h.Run("wait 3.1");
        Equip(bot, "Shield");
        // A held shield is still equipped after 9 s and has been used by 10 s.
        h.Run("wait 9");
        Assert.NotNull(power.EquipedPower);
        h.Run("wait 1");
        Assert.Null(power.EquipedPower);
    }

    [Fact]
    public void BumpingABotIsAnOpponentHit()
    {
        var h = Race(5.2f);
        var hits = Player.GetComponent<VehicleCollision>();
        float frac = 0f;
        // Records the impulse fraction of the opponent hit when contact begins.
        hits.Opponent.OnEnter.AddListener(() => frac = hits.GetImpulseFrac(Opponent));
        h.Run("down " + Stick, "drag " + Stick + " 100 0", "wait 1");
        // The bot is placed 2 units ahead of the player's moving car at rest, so the player runs
        // into it.
        Body(Place(Bots[0], Player.transform.position.x + 2f)).velocity = Vector3.zero;
        h.Run("wait 0.3");
        Assert.True(frac > 0f);
    }

    [Fact]
    public void HitsSortIntoGroundWallAndOpponentByLayerAndCountAboveTheirImpulseMinimum()
    {
        var h = Race();
        var car = Bots[0];
        var hits = car.GetComponent<VehicleCollision>();
        var (events, steps) = (new List<string>(), new GameObject().AddComponent<FixedSteps>());
        // Logs every enter, stay and exit, with the impulse fraction on enter, for all three hit
        // types in the order they occur.
        foreach (var (type, desc) in new[] { (Ground, hits.Ground), (Wall, hits.Wall), (Opponent, hits.Opponent) })
        {
            desc.OnEnter.AddListener(() => events.Add(type + " enter " + hits.GetImpulseFrac(type)));
            desc.OnStay.AddListener(() => events.Add(type + " stay"));
            desc.OnExit.AddListener(() => events.Add(type + " exit"));
        }
        // Layer 0 hits count as ground, layer 9 as wall and layer 8 as opponent. The 0.4 ground
        // hit is below the minimum and logs nothing; a repeated opponent hit logs a stay, and the
        // zero-impulse hit that follows ends it.
        foreach (var (layer, impulse) in new[] { (0, 0.4f), (0, 2.75f), (9, 1.625f), (8, 2.75f), (8, 2.75f), (8, 0f) })
        {
            var other = new GameObject("Other") { layer = layer }.AddComponent<BoxCollider>();
            var contact = new ContactPoint(car.transform.position, Vector3.up, null, other);   // the wall is touched at two points
            // SendMessage calls the car's collision handler directly, with no physics contact
            // needed.
            car.SendMessage("OnCollisionEnter", new Collision(layer == 9 ? new[] { contact, contact } : new[] { contact }, Vector3.up * impulse));
            int step = steps.Count;
            // Waits for at least one fixed step after each hit, so every hit is handled in a step
            // of its own.
            Until(h, () => steps.Count > step);
        }
        // Each type exits at the step after its hits stop, so ground exits before the wall enters.
        Assert.Equal("Ground enter 0.5, Ground exit, Wall enter 0.25, Wall exit, Opponent enter 0.5, Opponent stay, Opponent exit", string.Join(", ", events));
    }

    [Fact]
    public void SkinsTakeTheirColoursAfterASwapHaveXRayCopiesAndBodyWheelsParticlesAndShadowFollowTheCar()
    {
        var h = Race(5.2f);
        var swapper = Bots[0].GetComponent<VehicleSkinSwapper>();
        Material Paint() => swapper.CurrentSkin.transform.Find("Body").GetComponent<MeshRenderer>().material;
        var (color, pattern) = (swapper.GetColor(), new Texture2D(8, 8));
        // Sets the pattern and colours, swaps to another skin and sets them again; the new skin's
        // body material must hold the chosen colour, pattern and secondary colour.
        swapper.SetKittyColor(pattern, Color.red, Color.green, Color.blue);
        swapper.SetSkin("vehicle-racer");
        swapper.SetColor(color);
        swapper.SetKittyColor(pattern, Color.red, Color.green, Color.blue);
        Assert.Equal(("Racer(Clone)", color, pattern, Color.green), (swapper.CurrentSkin.name, Paint().GetColor("_VehicleColor"), Paint().GetTexture("_TexturePattern"), Paint().GetColor("_SecondaryColor")));

        h.Run("down " + Stick, "drag " + Stick + " 100 60", "wait 1");
        foreach (var car in Bots.Append(Player)) // one X-ray copy of each painted part, none of a whole car
        {
            var names = car.GetComponent<VehicleSkinSwapper>().VehicleSkinParent.GetComponentsInChildren<MeshRenderer>().Select(r => r.name).ToArray();
            var copies = names.Where(n => n.EndsWith("(XRay)")).ToArray();
            // Every mesh of a skin must have exactly one X-ray copy with the same name plus
            // (XRay), and none of its own.
            Assert.Equal(names.Where(n => !n.EndsWith("(XRay)")).Select(n => n + "(XRay)").OrderBy(n => n), copies.OrderBy(n => n));
            Assert.Contains("Body(XRay)", copies);
        }
        var skin = Player.GetComponent<VehicleSkinSwapper>().CurrentSkin.transform;
        var (body, wheel) = (skin.Find("Body"), skin.Find("RearLeftWheel"));
        var roll = wheel.localRotation;
        h.Run("wait 0");
        // After a frame of turning: the rear wheel has spun more than 10 degrees, the front
        // wheel's steering parent has turned, and the body has lowered and tilted.
        Assert.True(Turned(Quaternion.Inverse(roll) * wheel.localRotation) > 10f && Turned(skin.Find("FrontLeftWheel(TurningParent)").localRotation) > 1f);
        Assert.True(body.localPosition.y < 0.25f && Turned(body.localRotation) > 1f);
        Assert.True(Player.GetComponentInChildren<VehicleParticles>().GetComponent<ParticleSystem>().emission.enabled);
        var drop = Player.GetComponentInChildren<VehicleDropSpot>();
        Assert.True(Vector3.Angle(drop.transform.forward, drop.aim.Dir) < 10f);
        // The shadow projector reaches one unit past the ground distance, so its far plane is near
        // plane + ground distance + 1, compared to three decimals.
        Assert.Equal(drop.BlobProjector.nearClipPlane + drop.aim.GroundDist + 1f, drop.BlobProjector.farClipPlane, 3);
    }
}

/// <summary>
/// Counts FixedUpdate calls, so a test can wait until a physics step has passed.
/// </summary>
public class FixedSteps : MonoBehaviour
{
    public int Count;
    void FixedUpdate() => Count++;
}
