using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace SBGItems
{
    // The bundled sounds, played on the SFX bus SBG's own sounds use, at a world position.
    //
    //  - each sound is one Sound object, created once from its embedded mp3 and kept; every play is a new channel
    //  - 3D with linear rolloff, min distance 3 and max distance 60
    internal static class Sfx
    {
        // The SFX bus's channel group is locked once, before the first sound is made.
        static bool locked;

        /// <summary>
        /// A null entry records a sound that could not be made, so it is never retried.
        /// </summary>
        static readonly Dictionary<string, Sound?> sounds = new Dictionary<string, Sound?>();
        // Per sound volume; anything not listed plays at 0.9.
        static readonly Dictionary<string, float> Level = new Dictionary<string, float> {
            { "curry", 0.47f }, { "headset_on", 1f }, { "headset_break", 1.58f },
            { "gum_stretch", 0.85f }, { "gum_snap", 0.81f },
            { "brian_grow", 1.26f }, { "brian_shrink", 1.0f }, { "insight", 0.62f },
            { "skate_on", 0.73f }, { "world_start", 1f }, { "world_end", 0.65f },
            { "pistol", 1f },
            { "curry_eat", 0.158f }, { "brian_eat", 0.175f }, { "world_eat", 0.205f }, { "insight_eat", 0.217f },
        };

        // Plays `name` at `at`, scaled by its Level entry and `gain`. False if the sound could not be made or played.
        public static bool Play(string name, Vector3 at, float gain = 1f)
        {
            // "curry" at gain 1 plays at 0.47, and an unlisted sound at gain 2 plays at 1.8.
            float scale = gain * (Level.TryGetValue(name, out float lvl) ? lvl : 0.9f);
            try
            {
                if (!sounds.TryGetValue(name, out Sound? sound))
                    sounds[name] = sound = Make(name);
                if (!sound.HasValue) return false;

                FMOD.System core = RuntimeManager.CoreSystem;
                Bus bus = RuntimeManager.GetBus("bus:/SFX");
                FMOD.ChannelGroup group;
                // If the SFX bus has no channel group, the sound plays on the master group.
                if (bus.getChannelGroup(out group) != RESULT.OK) core.getMasterChannelGroup(out group);
                // Started paused, so position and volume are set before anything is heard.
                if (core.playSound(sound.Value, group, true, out Channel ch) != RESULT.OK) return false;

                VECTOR p = new VECTOR { x = at.x, y = at.y, z = at.z };
                VECTOR zero = new VECTOR();
                ch.set3DAttributes(ref p, ref zero);                          // world space position, zero velocity
                ch.setVolume(scale);
                ch.setPaused(false);
                return true;
            }
            catch (Exception e) { Safe.Verbose("sfx " + name + " failed: " + e.Message); return false; }
        }

        // Makes the sound from the embedded mp3, null if it is missing or FMOD can't read it.
        static Sound? Make(string name)
        {
            // Locking makes the bus's channel group exist even while none of its events play. The
            // flush applies the lock at once. A failure here only means falling back to the master
            // group.
            if (!locked)
            {
                locked = true;
                try { Bus b = RuntimeManager.GetBus("bus:/SFX"); b.lockChannelGroup(); RuntimeManager.StudioSystem.flushCommands(); }
                catch (Exception) { }
            }
            byte[] b64;
            using (Stream s = typeof(Sfx).Assembly.GetManifestResourceStream("SBGItems.Sfx." + name + ".mp3"))
            {
                if (s == null) { Rt.Log.LogWarning("SBGItems: sound " + name + " is missing"); return null; }
                MemoryStream ms = new MemoryStream();
                s.CopyTo(ms);
                b64 = ms.ToArray();
            }
            // With OPENMEMORY, FMOD reads the data's size from `length`, and cbsize must be set.
            CREATESOUNDEXINFO ex = new CREATESOUNDEXINFO {
                cbsize = Marshal.SizeOf(typeof(CREATESOUNDEXINFO)),
                length = (uint)b64.Length,
            };
            // CREATESAMPLE decodes the whole mp3 into memory when the sound is made.
            RESULT r = RuntimeManager.CoreSystem.createSound(b64, MODE.OPENMEMORY | MODE.CREATESAMPLE | MODE._3D | MODE._3D_LINEARROLLOFF, ref ex, out Sound s2);
            if (r != RESULT.OK) { Rt.Log.LogWarning("SBGItems: sound " + name + " could not be made: " + r); return null; }
            // With linear rolloff the sound is at full volume within 3 units and silent from 60.
            s2.set3DMinMaxDistance(3f, 60f);
            return s2;
        }
    }
}
