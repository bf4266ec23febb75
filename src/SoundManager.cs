/*
 * Loads the XACT audio engine, sound bank and wave bank from the content root, clamps and applies
 * category volumes, and plays cues by name. PlaySound(string) registers the name with Game.Strings
 * to get a handle; AllocateCue wraps that handle in a CueHandle, which fetches a fresh cue from
 * the sound bank, and appends it to CueList before the cue is played.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace ProjectB
{
    public class SoundManager
    {
        public AudioEngine AudioEngine;
        public SoundBank SoundBank;
        public WaveBank WaveBank;

        public List<CueHandle> CueList;

        private GameManager Game;


        public SoundManager(GameManager game)
        {
            Game = game;
            // Both banks take this engine as an argument, so it has to be created first.
            AudioEngine = new AudioEngine(Path.Combine(game.Content.RootDirectory, "tfe_sounds.xgs"));
            SoundBank = new SoundBank(AudioEngine, Path.Combine(game.Content.RootDirectory, "Sound Bank.xsb"));
            WaveBank = new WaveBank(AudioEngine, Path.Combine(game.Content.RootDirectory, "Wave Bank.xwb"));
            
            CueList = new List<CueHandle>(20);

            m_volumeEffects = 1.0f;
            m_volumeMusic = 1.0f;
        }


        private float m_volumeEffects;

        public float VolumeEffects
        {
            get { return m_volumeEffects; }
            set
            {
                // Effects volume is applied to the "Default" category; values outside 0 to 1 are
                // clamped, e.g. 1.5 becomes 1, and the engine is updated right after.
                AudioCategory effects = AudioEngine.GetCategory("Default");
                float clampedValue = value;
                if (clampedValue > 1.0f)
                {
                    clampedValue = 1.0f;
                }
                else if (clampedValue < 0.0f)
                {
                    clampedValue = 0.0f;
                }
                effects.SetVolume(clampedValue);
                AudioEngine.Update();
                m_volumeEffects = clampedValue;
            }
        }


        private float m_volumeMusic;

        public float VolumeMusic
        {
            get { return m_volumeMusic; }
            set
            {
                // Same clamping as VolumeEffects, applied to the "Music" category.
                AudioCategory music = AudioEngine.GetCategory("Music");
                float clampedValue = value;
                if (clampedValue > 1.0f)
                {
                    clampedValue = 1.0f;
                }
                else if (clampedValue < 0.0f)
                {
                    clampedValue = 0.0f;
                }
                music.SetVolume(clampedValue);
                AudioEngine.Update();
                m_volumeMusic = clampedValue;
            }
        }


        public Handle<string> PlaySound(string name)
        {
            // The handle is returned so callers can replay through PlaySound(Handle) without
            // passing the string again.
            Handle<string> cueHandle = Game.Strings.Add(name);
            PlaySound(cueHandle);
            return cueHandle;
        }


        public void PlaySound(Handle<string> handle)
        {
            Cue cue = AllocateCue(handle);
            // Playback is skipped if AllocateCue gave back no cue.
            if (cue != null)
            {
                cue.Play();
            }
        }


        public Cue AllocateCue(Handle<string> soundHandle)
        {
            // Every call fetches a new cue and adds another entry to CueList, so playing the same
            // sound twice stores two entries.
            CueHandle newCueHandle = new CueHandle(Game, SoundBank, soundHandle);
            CueList.Add(newCueHandle);
            return newCueHandle.Cue;
        }


        public struct CueHandle
        {
            public Cue Cue;
            public UInt32 NameID;

            public CueHandle(GameManager game, SoundBank sounds, Handle<string> name)
            {
                // The handle is resolved back to its name through Game.Strings for the lookup, and
                // its ID is kept as NameID.
                string nameStr = game.Strings.Get(name);

                Cue = sounds.GetCue(nameStr);
                NameID = name.ID;
            }
        }
    }
}
