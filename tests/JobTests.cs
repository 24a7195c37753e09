/*
 * Plays the game through each of its jobs and checks what the screen dump, the snek's rigidbody,
 * the sounds and the save data show afterwards. Every test starts from the scene that the Play
 * base opens, one frame after the title appears. Most tests leave the title and launch with Fly,
 * then set the snek's position and velocity directly. They then step frames with Wait or WaitUntil
 * and assert. Distances on screen and marker positions share a scale of four units per metre.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.scripts;
using UnityEngine;
using Xunit;

// One test a job of the game, as DESIGN.md lists them.
public class JobTests : Play
{
    [Fact]
    public void TitleShowsTheSavedRecordTogglesAndMarkers()
    {
        // A fresh save folder has no record, so the title reads 0m and both toggles are on.
        Assert.Contains("HiScoreText \"Record: 0m\", TitleIcon, SoundToggle (sound on), MusicToggle (music on)", S.Screen());
        Assert.True(S.Sound.TitleMusic.isPlaying);

        // Saving and then reopening checks that the title reads its values from the save file, not
        // from memory: the best of 10 and 25 shows as the record, and music off keeps the title
        // music silent.
        S.Game.Data = new SnekData { HiScores = { 10, 25 }, MusicEnabled = false };
        S.Game.SaveData();
        Open();
        Assert.Contains("HiScoreText \"Record: 25m\", TitleIcon, SoundToggle (sound on), MusicToggle (music off)", S.Screen());
        Assert.False(S.Sound.TitleMusic.isPlaying);
        // One marker per saved score, at four units per metre: 10 m at x 40 and 25 m at x 100.
        Assert.Equal(new[] { 40f, 100f }, Named("HiScoreMarker").Select(g => g.transform.position.x));
    }

    [Fact]
    public void AKeyOrAClickLeavesTheTitle()
    {
        // A single frame with Return held is enough to leave the title; the second line of the
        // dump then lists the aiming buttons first.
        S.Hold(KeyCode.Return, 1);
        Assert.Equal(SnekState.aiming, S.Snek.State);
        Assert.False(S.Sound.TitleMusic.isPlaying);
        Assert.StartsWith("shows: UpButton, RightButton, FireButton, HiScoreText", S.Screen().Split('\n')[1]);

        Open();
        // The click starts again from a reopened title, so it proves that a click alone leaves it.
        S.Click(400, 400);
        Assert.Equal(SnekState.aiming, S.Snek.State);
    }

    [Fact]
    public void AimingTurnsTheTargetWithinItsLimits()
    {
        S.Hold(KeyCode.Return, 1);
        Transform target = S.Snek.Target.transform, snek = S.Snek.transform;
        // Holding left for 400 frames drives the aim to its limit, so the target ends no more than
        // 3 units ahead of the snek, and the line's far end follows the target.
        S.Hold(KeyCode.LeftArrow, 400);
        Assert.InRange(target.position.x - snek.position.x, 2.9f, 3);
        Assert.Equal(target.position - snek.position, S.Snek.TargetLine.GetComponent<LineRenderer>().GetPosition(1));
        // Right, held just as long, stops the target at ground level, between -0.1 and 0, with the
        // right band showing.
        S.Press("right", 400);
        Assert.InRange(target.position.y, -0.1f, 0);
        Assert.True(S.Snek.RightBand.activeSelf);
    }

    [Fact]
    public void TheFireButtonLaunchesTowardTheTarget()
    {
        S.Hold(KeyCode.Return, 1);
        // The aim direction is read before firing, since the launch moves the snek away from it.
        Vector3 aim = Vector3.Normalize(S.Snek.Target.transform.position - S.Snek.transform.position);
        S.Press("fire");
        Assert.Equal(SnekState.active, S.Snek.State);
        // Launch speed along x is 28 times the aim direction's x, to two decimals.
        Assert.Equal(28 * aim.x, Body.velocity.x, 2);
        // The launch torque, over one 0.02 s step: x and y from 0 to 360, z from 0 to -360, beside the
        // -5 on z that the flight adds in the frame.
        Assert.InRange(Body.angularVelocity.x, 0, 7.2f);
        Assert.InRange(Body.angularVelocity.y, 0, 7.2f);
        Assert.InRange(Body.angularVelocity.z + 5, -7.2f, 0);
        Assert.True(S.Sound.RubberBandSound.isPlaying && S.Sound.BGM.isPlaying);
    }

    [Fact]
    public void FlightCapsSpeedBouncesFromTheApexAndBooms()
    {
        // From 20 units up, with 1 unit/s forward, one frame raises the forward speed to 1.02.
        Fly(new Vector3(5, 20, 0), new Vector3(1, 0, 0));
        S.Wait(1);
        Assert.Equal(1.02f, Body.velocity.x, 3);
        // The snek falls until its vertical speed turns positive, and that first upward speed is
        // exactly 8, with 6 noted as the greatest height.
        WaitUntil(() => Body.velocity.y > 0);
        Assert.Equal(8, Body.velocity.y, 3);
        Assert.Equal(6, S.Snek.MaxHeight);


        // A launch at (80, 60) is held to 50 on x after one frame and counts one sonic boom, which
        // turns on the Cobalt skin and its 50 particles.
        Fly(new Vector3(5, 20, 0), new Vector3(80, 60, 0));
        S.Wait(1);
        Assert.Equal(50, Body.velocity.x);
        Assert.Equal(39.8f, Body.velocity.y, 2);
        Assert.Equal(1, S.Snek.SonicBooms);
        Assert.Contains("skin Cobalt", S.Screen());
        Assert.Equal(50, S.Snek.CobaltParticles.GetComponent<ParticleSystem>().particleCount);

        Fly(new Vector3(5, 120, 0), new Vector3(0, 10, 0));
        // A rock 1.1 units above a snek rising at 10 gives a vertical speed of 44 after one frame.
        Put(S.Game.RockPrefab, 5, 121.1f);
        S.Wait(1);
        Assert.Equal(44, Body.velocity.y, 3);
    }

    [Fact]
    public void HudShowsDistanceHeightAndResetAndClearsTheStart()
    {
        // At x 60 and y 12 the HUD reads 15 m and 3 m, each being units divided by four, and the
        // reset button shows.
        Fly(new Vector3(60, 12, 0), Vector3.zero);
        S.Wait(1);
        Assert.Contains("DistanceText \"15m\", ElevationText \"3m\", HiScoreText \"Record: 0m\", ResetButton", S.Screen());
        Assert.All(S.Game.StartingObjects, g => Assert.False(g.activeSelf));
        Assert.True(S.Game.StartingMountain.activeSelf);
        // The starting objects are hidden as soon as the flight starts; the starting mountain goes
        // only once the snek is far ahead, at x 300.
        S.Snek.transform.position = new Vector3(300, 12, 0);
        S.Wait(1);
        Assert.False(S.Game.StartingMountain.activeSelf);
    }

    [Fact]
    public void AClickOrSpaceJumpsOnlyNearTheGround()
    {
        Fly(new Vector3(5, 0.5f, 0), new Vector3(10, 0, 0));
        // A click while 0.5 units above the ground counts one jump and gives an upward speed of 5
        // to 7.
        S.Click(400, 440);
        Assert.Equal(1, S.Snek.TimesJumped);
        Assert.InRange(Body.velocity.y, 5, 7);
        S.Wait(3);
        // After three frames in the air, Space no longer jumps, so the count stays 1.
        S.Hold(KeyCode.Space, 1);
        Assert.Equal(1, S.Snek.TimesJumped);
    }

    [Fact]
    public void AClickOnAFlyingDroneDropsIt()
    {
        S.Hold(KeyCode.Return, 1);
        GameObject drone = Put(S.Game.MissilePrefab, 8, 4);
        S.Wait(1);
        // The dump gives the drone's screen position as two whole numbers, and the click goes to
        // that exact point.
        Match at = Regex.Match(S.Screen(), @"Drone at (\d+) (\d+)");
        S.Click(float.Parse(at.Groups[1].Value), float.Parse(at.Groups[2].Value));
        Assert.Equal(1, S.Snek.DronesClicked);
        // A drone that is clicked starts to fall, because its gravity turns on.
        Assert.True(drone.GetComponent<Rigidbody>().useGravity);
    }

    [Fact]
    public void HitsExplodeSmashThudAndSting()
    {
        // The snek, moving at 10 on x, hits TNT one unit ahead; a single frame leaves it at (20,
        // 31.2, 0), with one Explosion spawned.
        Fly(new Vector3(5, 3, 0), new Vector3(10, 0, 0));
        GameObject tnt = Put(S.Game.TntPrefab, 6, 3);
        S.Wait(1);
        Assert.Equal(new Vector3(20, 31.2f, 0), Body.velocity);
        Assert.DoesNotContain(tnt, GameObject.FindGameObjectsWithTag("Fireworks"));
        Assert.Single(Named("Explosion"));

        Fly(new Vector3(5, 3, 0), new Vector3(20, 0, 0));
        Put(S.Game.MissilePrefab, 7, 3);
        // The missile raises the explosive count to 2, since the TNT hit carries over within the
        // test, and it pushes speed to the cap of 50.
        S.Wait(5);
        Assert.Equal(2, S.Snek.ExplosivesHit);
        Assert.Equal(50, Body.velocity.x);

        // At 45 units/s the snek smashes the rock; at 10 it only thuds, so the count stays 1, the
        // rock stays, and the hit sound plays.
        Fly(new Vector3(5, 0.5f, 0), new Vector3(45, 0, 0));
        Put(S.Game.RockPrefab, 8, 0);
        S.Wait(5);
        Assert.Equal(1, S.Snek.RocksSmashed);
        Assert.Single(Named("RockExplosion"));

        Fly(new Vector3(5, 0.5f, 0), new Vector3(10, 0, 0));
        Put(S.Game.RockPrefab, 8, 0);
        S.Wait(20);
        Assert.Equal(1, S.Snek.RocksSmashed);
        Assert.Single(GameObject.FindGameObjectsWithTag("Rock"));
        Assert.True(S.Sound.RockHitSound.isPlaying);

        Fly(new Vector3(5, 3, 0), new Vector3(20, 0, 0));
        GameObject hornet = Put(S.Game.HornetPrefab, 8, 3);
        // A hornet sting counts one hit and slows the snek from 20 to about 10.
        S.Wait(3);
        Assert.Equal(1, S.Snek.BeesHit);
        Assert.Equal(10, Body.velocity.x, 1);
        // Putting the snek back just before the same hornet must not count a second sting.
        S.Snek.transform.position = hornet.transform.position - new Vector3(2, 0, 0);
        S.Wait(3);
        Assert.Equal(1, S.Snek.BeesHit);
    }

    [Fact]
    public void TheWorldSpawnsAheadCullsBehindAndMoves()
    {
        Fly(new Vector3(0, 20, 0), Vector3.zero);
        // The snek is stepped from x 0 to 300 by 5, one frame at each of 61 positions, so the
        // world builds land ahead and culls it behind.
        for (int x = 0; x <= 300; x += 5)
        {
            S.Snek.transform.position = new Vector3(x, 20, 0);
            S.Wait(1);
        }
        float[] land = Named("Land").Select(g => g.transform.position.x).ToArray();
        // After this walk the nearest land is at 220 or beyond and the farthest lies past 300,
        // with the single mountain at 310.
        Assert.True(land.Min() >= 220 && land.Max() > 300);
        Assert.Equal(310, Named("Mountain").Single().transform.position.x);
        Assert.Equal(S.Snek.transform.position, S.Snek.CobaltParticles.transform.position);

        // A drone at z 5 flies at 10 on x and a hornet at z -5 flies at -30.
        GameObject drone = Put(S.Game.MissilePrefab, 300, 4, 5), hornet = Put(S.Game.HornetPrefab, 300, 4, -5);
        S.Wait(1);
        Assert.Equal(new Vector3(10, 0, 0), drone.GetComponent<Rigidbody>().velocity);
        Assert.Equal(new Vector3(-30, 0, 0), hornet.GetComponent<Rigidbody>().velocity);

        // An explosion holds 50 particles after 2 frames and is gone within 60 more.
        GameObject burst = Put(S.Snek.ExplosionPrefab, 300, 0, 5);
        S.Wait(2);
        Assert.Equal(50, burst.GetComponent<ParticleSystem>().particleCount);
        S.Wait(60);
        Assert.DoesNotContain(burst, Named("Explosion"));
    }

    [Fact]
    public void ADescentFromAbove60RidesTheRailsUntilFireworks()
    {
        // A descent that starts at 70 up reaches the rails at 50.7 to 50.75 within 20 frames,
        // slows the music to a pitch of 0.75 and lays out 5 glaciers.
        Fly(new Vector3(10, 70, 0), new Vector3(20, 1, 0));
        WaitUntil(() => S.Snek.State == SnekState.rails, 20);
        Assert.InRange(S.Snek.transform.position.y, 50.7f, 50.75f);
        Assert.Equal(0.75f, S.Sound.BGM.pitch);
        Assert.Equal(5, Named("Glacier").Length);
        S.Hold(KeyCode.LeftArrow, 10);
        Assert.True(Body.velocity.z > 0);
        // The left arrow steers toward positive z and a gyro turn about x steers toward negative
        // z; forward speed stays above 10, and the camera sits at (-5, 5, 0) from the snek.
        Input.gyro.rotationRateUnbiased = new Vector3(1, 0, 0);
        S.Wait(10);
        Assert.True(Body.velocity.z < 0);
        Assert.True(Body.velocity.x > 10);
        Assert.Equal(S.Snek.transform.position + new Vector3(-5, 5, 0), S.Camera.transform.position);

        // TNT placed 1.1 ahead on the rail line ends the ride: pitch back to 1, gyro off, then
        // free flight within 2 of z 0, falling below 50.
        Put(S.Game.TntPrefab, S.Snek.transform.position.x + 1.1f, 50.75f, S.Snek.transform.position.z);
        WaitUntil(() => S.Snek.State == SnekState.leavingRails, 20);
        Assert.Equal(1f, S.Sound.BGM.pitch);
        Assert.False(Input.gyro.enabled);
        WaitUntil(() => S.Snek.State == SnekState.active, 300);
        Assert.InRange(S.Snek.transform.position.z, -2, 2);
        S.Wait(1);
        Assert.True(S.Snek.transform.position.y < 50 && Body.velocity.y < 0);
    }

    [Fact]
    public void TooSlowOnTheGroundOrResetEndsTheRunWithResults()
    {
        // Crawling at 1 unit/s near the ground from x 28 ends the run within 150 frames; 28 / 4
        // gives the 7 m that becomes the record and the only saved score.
        Fly(new Vector3(28, 0.5f, 0), new Vector3(1, 0, 0));
        S.Snek.RocksSmashed = 3;
        WaitUntil(() => S.Snek.State == SnekState.dead, 150);
        string screen = S.Screen();
        Assert.Contains("Rocks Smashed: 3", screen);
        Assert.Contains("Final Distance: 7m", screen);
        Assert.Contains("HiScoreText \"Record: 7m\"", screen);
        Assert.Contains("shows: Results, ", screen);
        Assert.Contains("TapToContinue, ResultsTitle", screen);
        Assert.Equal(new[] { 7 }, S.Game.Data.HiScores);
        Assert.True(File.Exists(SaveFile));
        Assert.True(S.Sound.SnekTada.isPlaying);
        Assert.False(S.Sound.BGM.isPlaying);

        // A second run reset at x 8 also ends, yet the saved scores stay as they were.
        S.Hold(KeyCode.Return, 1);
        Fly(new Vector3(8, 10, 0), Vector3.zero);
        S.Press("reset");
        Assert.Equal(SnekState.dead, S.Snek.State);
        Assert.Equal(new[] { 7 }, S.Game.Data.HiScores);
    }

    [Fact]
    public void AKeyOnTheResultsStartsANewRun()
    {
        // The first run is reset at x 100 with 2 rocks smashed; Return on the results then starts
        // a new one.
        Fly(new Vector3(100, 10, 0), Vector3.zero);
        S.Wait(10);
        S.Snek.RocksSmashed = 2;
        S.Press("reset");
        S.Hold(KeyCode.Return, 1);
        S.Wait(1);
        // The new run is back to aiming at (0, 2, 0) with counters cleared, the 25 m record marker
        // at x 100, one land piece at 30, and the start scenery shown again.
        Assert.Equal(SnekState.aiming, S.Snek.State);
        Assert.Equal(0, S.Snek.RocksSmashed);
        Assert.DoesNotContain("Results", S.Screen());
        Assert.Equal(new Vector3(0, 2, 0), S.Snek.transform.position);
        Assert.Equal(100, Named("HiScoreMarker").Single().transform.position.x, 0);
        Assert.Equal(30, Named("Land").Single().transform.position.x);
        Assert.True(S.Game.StartingMountain.activeSelf && S.Game.StartingObjects.All(g => g.activeSelf));
    }

    [Fact]
    public void TogglesSwapSpritesSaveAndStopOrRestartMusic()
    {
        Fly(new Vector3(5, 10, 0), Vector3.zero);
        // Music off stops the music during flight, and a ride on the rails then leaves its pitch
        // at 1.
        S.Press("music");
        Assert.Contains("MusicToggle (music off)", S.Screen());
        Assert.False(S.Sound.BGM.isPlaying);
        S.Snek.transform.position = new Vector3(10, 70, 0);
        WaitUntil(() => S.Snek.State == SnekState.rails, 20);
        Assert.Equal(1f, S.Sound.BGM.pitch);
        // Music back on while on the rails restarts it at the rails' 0.75 pitch.
        S.Press("music");
        Assert.True(S.Sound.BGM.isPlaying);
        Assert.Equal(0.75f, S.Sound.BGM.pitch);

        // Sound off also reads as music off and silences the music; reopening shows both were
        // saved.
        S.Press("sound");
        Assert.Contains("SoundToggle (sound off), MusicToggle (music off)", S.Screen());
        Assert.False(S.Sound.BGM.isPlaying);
        Open();
        Assert.False(S.Game.Data.SoundEnabled || S.Game.Data.MusicEnabled);
    }

    [Fact]
    public void TheSaveFileSurvivesARestartAndABadOneLoadsAsDefaults()
    {
        // The values added and saved here must come back after reopening.
        S.Game.Data.HiScores.Add(12);
        S.Game.Data.SoundEnabled = false;
        S.Game.SaveData();
        Open();
        Assert.Equal(new[] { 12 }, S.Game.Data.HiScores);
        Assert.False(S.Game.Data.SoundEnabled);

        // Three bytes that are not a save load as defaults: no scores and sound on.
        File.WriteAllBytes(SaveFile, new byte[] { 1, 2, 3 });
        Open();
        Assert.Empty(S.Game.Data.HiScores);
        Assert.True(S.Game.Data.SoundEnabled);
    }

    [Fact]
    public void OnAndroidTheRailsUseTheMobileTexts()
    {
        // On Android the rails show the mobile texts, with a distance in the tens of metres and no
        // plain record text, and the camera turned so that its up vector is level.
        Open(android: true);
        Fly(new Vector3(40, 70, 0), new Vector3(20, 1, 0));
        WaitUntil(() => S.Snek.State == SnekState.rails, 20);
        S.Wait(1);
        string screen = S.Screen();
        Assert.Matches("MobileDistanceText \"1.m\"", screen);
        Assert.Contains("MobileHiScoreText \"Record: 0m\"", screen);
        Assert.DoesNotContain("HiScoreText \"Record", screen.Replace("MobileHiScoreText", ""));
        Assert.Equal(0, (S.Camera.transform.rotation * Vector3.up).y, 3);

        // Leaving the rails brings back the plain two-digit distance and record texts and drops
        // every mobile text.
        Put(S.Game.TntPrefab, S.Snek.transform.position.x + 2, 50.75f);
        WaitUntil(() => S.Snek.State == SnekState.leavingRails, 20);
        Assert.Matches("DistanceText \"..m\", HiScoreText \"Record: 0m\"", S.Screen());
        Assert.DoesNotContain("Mobile", S.Screen());
    }
}
