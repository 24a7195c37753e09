/*
 * Checks the rules under the game's jobs: a save file holding a foreign serialized type must not
 * be built, sound and music switches gate playback, and a slow snek dies only when all its
 * conditions hold. It uses the same Play base as the job tests, so each test opens a fresh scene
 * with its own save folder.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// The rules and error paths that the jobs rest on.
public class RuleTests : Play
{
    [Serializable]
    public class Intruder
    {
        /// <summary>
        /// Counts every deserialization of this type; it is static, so it lives for the whole test
        /// run.
        /// </summary>
        public static int Built;

        /// <summary>
        /// The formatter calls this after it builds an instance, so any load that accepts the type
        /// raises the count.
        /// </summary>
        [OnDeserialized]
        void Arrived(StreamingContext context) => Built++;
    }

    [Fact]
    public void TheSaveBinderRefusesAForeignType()
    {
        // The save file is written with a type that is not save data, and the scene is then
        // reopened over it.
        using (FileStream file = File.Create(SaveFile))
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(file, new Intruder());
#pragma warning restore SYSLIB0011
        Open();
        // Nothing was built, and the data fell back to defaults with sound and music on.
        Assert.Equal(0, Intruder.Built);
        Assert.True(S.Game.Data.SoundEnabled && S.Game.Data.MusicEnabled);
    }

    [Fact]
    public void SoundOffSilencesAllAndMusicOffOnlyMusic()
    {
        // Music off still lets effects play, but music neither starts nor changes pitch.
        S.Game.Data.MusicEnabled = false;
        S.Sound.PlaySound(Sounds.fireworks);
        S.Sound.PlaySound(Sounds.bgm);
        S.Sound.FlipPitch();
        Assert.True(S.Sound.FireworksSound.isPlaying);
        Assert.False(S.Sound.BGM.isPlaying);
        Assert.Equal(1f, S.Sound.BGM.pitch);

        S.Game.Data.MusicEnabled = true;
        // Sound off silences effects and music alike, even though music is on.
        S.Game.Data.SoundEnabled = false;
        S.Sound.PlaySound(Sounds.rock);
        S.Sound.PlaySound(Sounds.bgm);
        S.Sound.FlipPitch();
        Assert.False(S.Sound.RockHitSound.isPlaying || S.Sound.BGM.isPlaying);
        Assert.Equal(1f, S.Sound.BGM.pitch);
    }

    [Fact]
    public void SlowDeathNeedsTheActiveStateTheGraceAndTheGround()
    {
        // Still on the ground for 60 frames, the snek stays active within the grace time.
        Fly(new Vector3(5, 0.5f, 0), Vector3.zero);
        S.Wait(60);
        Assert.Equal(SnekState.active, S.Snek.State);
        // In aiming, no wait ends the run.
        S.Snek.State = SnekState.aiming;
        S.Wait(60);
        Assert.Equal(SnekState.aiming, S.Snek.State);

        S.Snek.State = SnekState.active;
        // Resting on a rock at 1.2 is not ground, so 100 frames pass with the run still on.
        Put(S.Game.RockPrefab, 5, 0);
        S.Snek.transform.position = new Vector3(5, 1.2f, 0);
        S.Wait(100);
        Assert.Equal(SnekState.active, S.Snek.State);
    }
}
