// Audio (issue 10, J12): music by type with fades and queue, pooled effects, rate-limited collision sounds, the robot's move sounds.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioTests
{
    static readonly AudioClip menuTrack = new AudioClip("menu", 60f), introTrack = new AudioClip("intro", 30f), done = new AudioClip("done", 0.5f);

    /// <summary>The kept AudioManager with its music source, two pooled sources and a backup.</summary>
    static AudioManager Manager()
    {
        var audio = SceneKit.Make<AudioManager>();
        audio.soundMixer = new AudioMixer();
        AudioSource Source() => audio.gameObject.AddComponent<AudioSource>();
        audio.Set("musicSource", Source()).Set("backupSource", Source()).Set("possibleSoundSources", new List<AudioSource> { Source(), Source() });
        audio.musicList.Add(new AudioManager.GlobalMusic { clip = menuTrack, type = MusicType.MainMenu });
        audio.musicList.Add(new AudioManager.GlobalMusic { clip = introTrack, type = MusicType.IntroZone1Level0 });
        audio.soundList.Add(new AudioManager.GlobalSound { clip = done, type = SoundType.TaskCompleted, pitch = new Vector2(0.9f, 1.1f), volume = 0.3f });
        return audio.Activate();
    }

    [Fact]
    public void MusicFadesIntoTheQueuedTrackAtItsVolumeAndAStopStaysStopped()
    {
        SceneKit.Fresh();
        AudioManager audio = Manager();
        var music = audio.Get<AudioSource>("musicSource");
        audio.OnPlayMusic(MusicType.MainMenu, 1f);
        Engine.RunSeconds(0.5f);
        Assert.Same(menuTrack, music.clip);
        Assert.True(music.loop);

        // Asked for while the menu track plays, the intro waits for the fade-out, then fades in to its own volume, once.
        audio.OnPlayMusic(MusicType.IntroZone1Level0, 0.5f);
        Engine.RunSeconds(0.5f);
        Assert.Same(menuTrack, music.clip);
        Assert.InRange(music.volume, 0.4f, 0.6f);
        Engine.RunSeconds(1f);
        Assert.Same(introTrack, music.clip);
        Assert.False(music.loop);
        Engine.RunSeconds(1f);
        Assert.Equal(0.5f, music.volume);

        // A stop (a level loading) fades it out and nothing starts again.
        audio.OnStopMusic();
        Engine.RunSeconds(3f);
        Assert.False(music.isPlaying);

        // A stop while a track waits drops the waiting track.
        audio.OnPlayMusic(MusicType.MainMenu, 1f);
        Engine.Step();
        audio.OnPlayMusic(MusicType.IntroZone1Level0, 0.5f);
        audio.OnStopMusic();
        Engine.RunSeconds(3f);
        Assert.False(music.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EffectsTakeAFreePooledSourceThenTheBackup()
    {
        SceneKit.Fresh();
        AudioManager audio = Manager();
        var pool = audio.Get<List<AudioSource>>("possibleSoundSources");
        var backup = audio.Get<AudioSource>("backupSource");
        Engine.Step();

        // A volume of 0 takes the entry's own; another is used as given.
        audio.OnPlaySound(SoundType.TaskCompleted);
        audio.OnPlaySound(SoundType.TaskCompleted, 0.8f);
        Assert.Same(done, pool[0].clip);
        Assert.Equal(0.3f, pool[0].volume);
        Assert.Equal(0.8f, pool[1].volume);
        Assert.InRange(pool[0].pitch, 0.9f, 1.1f);
        Assert.False(backup.isPlaying);
        audio.OnPlaySound(SoundType.TaskCompleted);
        Assert.True(backup.isPlaying);

        // A type with no entry plays nothing; a clip asked for with -1 takes soundVolume in a freed source.
        audio.OnPlaySound(SoundType.DoorOpenA);
        Engine.RunSeconds(0.6f);
        Assert.False(pool[0].isPlaying);
        audio.soundVolume = 0.7f;
        audio.OnPlaySound(menuTrack, Vector2.one);
        Assert.Same(menuTrack, pool[0].clip);
        Assert.Equal(0.7f, pool[0].volume);
        Assert.False(pool[1].isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void CollisionsPlayTheStrongestReachedSoundNotIgnoredByTag()
    {
        SceneKit.Fresh();
        SceneKit.Make<SoundController>().Activate();
        AudioClip soft = new AudioClip("soft", 0.2f), hard = new AudioClip("hard", 0.2f);
        var box = SceneKit.Make<CollisionSound>();
        var source = box.gameObject.AddComponent<AudioSource>();
        box.audiDataList.Add(new CollisionSound.AudiData { audioClips = { soft }, forceImpact = 2f });
        box.audiDataList.Add(new CollisionSound.AudiData { audioClips = { hard }, forceImpact = 5f, ignoreTags = { "Player" } });
        box.Activate();
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        var player = new GameObject("Player") { tag = "Player" }.AddComponent<BoxCollider>();
        Engine.Step();

        AudioClip Hit(Collider other, float speed)
        {
            source.Stop();
            source.clip = null;
            box.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = other, relativeVelocity = new Vector3(0f, 0f, speed) });
            return source.isPlaying ? source.clip : null;
        }
        Assert.Null(Hit(wall, 1f));
        Assert.Same(soft, Hit(wall, 3f));
        Assert.Same(hard, Hit(wall, 6f));
        Assert.Same(soft, Hit(player, 6f));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SoundControllerRefusesACrowdOfOneClip()
    {
        SceneKit.Fresh();
        var sounds = SceneKit.Make<SoundController>().Activate();
        Engine.Step();

        // Close together: with two copies playing, a third started within 0.4 s of the newest is refused.
        Assert.True(sounds.CanPlaySound("hit", 10f));
        Assert.True(sounds.CanPlaySound("hit", 10f));
        Assert.False(sounds.CanPlaySound("hit", 10f));
        Assert.True(sounds.CanPlaySound("other", 10f));

        // Spread out: at most six copies at once; one ending frees a place.
        for (int i = 0; i < 4; i++)
        {
            Engine.RunSeconds(0.5f);
            Assert.True(sounds.CanPlaySound("hit", 10f));
        }
        Engine.RunSeconds(0.5f);
        Assert.False(sounds.CanPlaySound("hit", 10f));
        Engine.RunSeconds(9f);
        Assert.True(sounds.CanPlaySound("hit", 10f));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MoveSoundsStartLoopWithSpeedAndStop()
    {
        SceneKit.Fresh();
        var ai = SceneKit.Make<AudioAI>();
        AudioSource Source(float length) { var s = ai.gameObject.AddComponent<AudioSource>(); s.clip = new AudioClip("move", length); return s; }
        AudioSource start = Source(0.1f), idle = Source(1f), stop = Source(0.1f);
        idle.loop = true;
        ai.Set("AudioMoveStart", start).Set("AudioMoveIdle", idle).Set("AudioMoveStop", stop).Activate();
        Engine.Step();

        ai.OnMoveChar(Vector3.right, 5f);
        Assert.True(start.isPlaying);
        ai.OnMoveChar(Vector3.right, 5f);
        Assert.False(idle.isPlaying);
        Engine.RunSeconds(0.2f);
        ai.OnMoveChar(Vector3.right, 5f);
        Assert.True(idle.isPlaying);
        ai.OnMoveChar(Vector3.right, 5f);
        Assert.Equal(1.35f, idle.pitch, 3);
        ai.OnMoveChar(Vector3.forward, 20f);
        Assert.Equal(1.5f, idle.pitch, 3);

        ai.OnMoveChar(Vector3.zero);
        Assert.False(idle.isPlaying);
        Assert.True(stop.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }
}
