/*
 * Maps each Sounds value to an AudioSource field and plays or stops it, reading the sound and
 * music toggles from the GameController's saved data. PlaySound does nothing when sound is off and
 * also needs music on for the two music tracks. StopSound ignores both toggles, so any source can
 * be stopped at any time. FlipPitch switches the background music between normal and lowered
 * pitch, and each call undoes the one before.
 */
using UnityEngine;

public enum Sounds
{
    fireworks,
    explosion,
    drone,
    rock,
    rockSmash,
    rubberBand,
    groundHit,
    bgm,
    title,
    bee,
    snekTada,
    wahoo
}
public class SoundController : MonoBehaviour
{
    public GameController Game;
    public AudioSource FireworksSound;
    public AudioSource ExplosionSound;
    public AudioSource DroneExplosionSound;
    public AudioSource RockHitSound;
    public AudioSource RockSmashSound;
    public AudioSource RubberBandSound;
    public AudioSource HornetSound;
    public AudioSource GroundSound;
    public AudioSource SnekTada;
    public AudioSource Wahoo;
    public AudioSource BGM;
    public AudioSource TitleMusic;


    public void PlaySound(Sounds sound, bool loop = false)
    {
        // With sound off no case plays, music included.
        if (!Game.Data.SoundEnabled)
        {
            return;
        }
        switch (sound)
        {
            case Sounds.fireworks:
                FireworksSound.Play();
                break;
            case Sounds.drone:
                DroneExplosionSound.Play();
                break;
            case Sounds.rock:
                RockHitSound.Play();
                break;
            case Sounds.rockSmash:
                RockSmashSound.Play();
                break;
            case Sounds.rubberBand:
                RubberBandSound.Play();
                break;
            case Sounds.groundHit:
                GroundSound.Play();
                break;
            case Sounds.explosion:
                ExplosionSound.Play();
                break;
            case Sounds.bee:
                HornetSound.Play();
                break;
            case Sounds.snekTada:
                SnekTada.Play();
                break;
            case Sounds.wahoo:
                Wahoo.Play();
                break;
            case Sounds.bgm:
                // Music plays only when both toggles are on.
                if(Game.Data.MusicEnabled)
                    BGM.Play();
                break;
            case Sounds.title:
                if(Game.Data.MusicEnabled)
                    TitleMusic.Play();
                break;
        }
    }

    /// <summary>
    /// Stops a source with no toggle check, so music started earlier can still be stopped after a
    /// toggle changes.
    /// </summary>
    public void StopSound(Sounds sound)
    {
        switch (sound)
        {
            case Sounds.fireworks:
                FireworksSound.Stop();
                break;
            case Sounds.drone:
                DroneExplosionSound.Stop();
                break;
            case Sounds.rock:
                RockHitSound.Stop();                
                break;
            case Sounds.rockSmash:
                RockSmashSound.Stop();
                break;
            case Sounds.rubberBand:
                RubberBandSound.Stop();
                break;
            case Sounds.groundHit:
                GroundSound.Stop();
                break;
            case Sounds.explosion:
                ExplosionSound.Stop();
                break;
            case Sounds.bee:
                HornetSound.Stop();
                break;
            case Sounds.snekTada:
                SnekTada.Stop();
                break;
            case Sounds.wahoo:
                Wahoo.Stop();
                break;
            case Sounds.bgm:
                BGM.Stop();
                break;
            case Sounds.title:
                TitleMusic.Stop();
                break;
        }
    }

    /// <summary>
    /// A pitch under 0.9 counts as lowered and goes back to 1, and any other pitch drops to 0.75.
    /// With sound or music off the pitch is left as it is.
    /// </summary>
    public void FlipPitch()
    {
        if (!Game.Data.SoundEnabled || !Game.Data.MusicEnabled)
        {
            return;
        }
        else
        if (BGM.pitch < 0.9)
        {
            BGM.pitch = 1f;
        }
        else
        {
            BGM.pitch = 0.75f;
        }
    }

}
