// Stand-in for the FMOD Core and Studio API and FMODUnity's RuntimeManager: sounds are kept in
// memory and every play is recorded on the channel list; nothing is heard.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK = 0, ERR_FORMAT = 19, ERR_INVALID_HANDLE = 30, ERR_INVALID_PARAM = 31 }
    [Flags] public enum MODE : uint { DEFAULT = 0, _3D = 0x10, OPENMEMORY = 0x800, CREATESAMPLE = 0x100, _3D_LINEARROLLOFF = 0x200000 }
    public struct VECTOR { public float x, y, z; }
    public struct CREATESOUNDEXINFO { public int cbsize; public uint length; }

    public struct Sound
    {
        internal int handle;
        public RESULT set3DMinMaxDistance(float min, float max) => System.Sounds.TryGetValue(handle, out var s) && min >= 0 && max >= min ? s.Range(min, max) : RESULT.ERR_INVALID_PARAM;
    }

    public struct ChannelGroup { internal string name; public bool hasHandle() => name != null; }

    public struct Channel
    {
        internal int handle;
        /// <summary>
        /// The channel setters always return OK here, even for a channel that FMOD would report as
        /// an invalid handle.
        /// </summary>
        public RESULT set3DAttributes(ref VECTOR pos, ref VECTOR vel) { System.Played[handle].Position = pos; return RESULT.OK; }
        public RESULT setVolume(float volume) { System.Played[handle].Volume = volume; return RESULT.OK; }
        public RESULT setPaused(bool paused) { System.Played[handle].Paused = paused; return RESULT.OK; }
    }

    /// The core system: a sound is made from mp3 bytes (an ID3 tag or an MPEG frame header first) and each play is a channel.
    public struct System
    {
        internal sealed class Made { public int Bytes; public float Min = 1, Max = 10000; public RESULT Range(float a, float b) { Min = a; Max = b; return RESULT.OK; } }
        public sealed class Play { public int Sound; public string Group; public VECTOR Position; public float Volume = 1; public bool Paused; }
        internal static readonly Dictionary<int, Made> Sounds = new();
        public static readonly List<Play> Played = new();

        /// <summary>
        /// Only checks for an ID3 tag or an MPEG frame header and decodes nothing, unlike FMOD.
        /// </summary>
        public RESULT createSound(byte[] data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = default;
            if (data == null || exinfo.cbsize <= 0 || exinfo.length == 0 || exinfo.length > data.Length) return RESULT.ERR_INVALID_PARAM;
            bool id3 = data.Length >= 3 && data[0] == (byte)'I' && data[1] == (byte)'D' && data[2] == (byte)'3';
            bool frame = data.Length >= 2 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0;
            if (!id3 && !frame) return RESULT.ERR_FORMAT;
            int h = Sounds.Count + 1;
            Sounds[h] = new Made { Bytes = (int)exinfo.length };
            sound = new Sound { handle = h };
            return RESULT.OK;
        }
        public RESULT getMasterChannelGroup(out ChannelGroup group) { group = new ChannelGroup { name = "master" }; return RESULT.OK; }
        public RESULT playSound(Sound sound, ChannelGroup group, bool paused, out Channel channel)
        {
            channel = default;
            if (!Sounds.ContainsKey(sound.handle)) return RESULT.ERR_INVALID_HANDLE;
            Played.Add(new Play { Sound = sound.handle, Group = group.name, Paused = paused });
            channel = new Channel { handle = Played.Count - 1 };
            return RESULT.OK;
        }
    }
}

namespace FMOD.Studio
{
    public struct Bus
    {
        internal string path; internal bool locked;
        public RESULT lockChannelGroup() { FMODUnity.RuntimeManager.Locked.Add(path); return RESULT.OK; }
        /// A bus has a channel group only while it is locked or one of its events plays.
        public RESULT getChannelGroup(out ChannelGroup group)
        {
            group = default;
            if (!FMODUnity.RuntimeManager.Locked.Contains(path)) return RESULT.ERR_INVALID_HANDLE;
            group = new ChannelGroup { name = path };
            return RESULT.OK;
        }
    }
    /// <summary>
    /// Returns OK at once, while FMOD Studio blocks until the queued commands are processed.
    /// </summary>
    public struct System { public RESULT flushCommands() => RESULT.OK; }
}

namespace FMODUnity
{
    using UnityEngine;

    public struct EventReference
    {
        public string Path;
        public bool IsNull => string.IsNullOrEmpty(Path);
        public override string ToString() => Path;
    }

    public static class RuntimeManager
    {
        internal static readonly HashSet<string> Locked = new();
        public static readonly List<(string path, Vector3 at)> OneShots = new();
        public static FMOD.System CoreSystem => default;
        public static FMOD.Studio.System StudioSystem => default;
        public static FMOD.Studio.Bus GetBus(string path) => new FMOD.Studio.Bus { path = path };
        /// <summary>
        /// Records the one-shot instead of playing it, as FMOD would.
        /// </summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            if (eventReference.IsNull) throw new ArgumentException("event reference is null");
            OneShots.Add((eventReference.Path, position));
        }
    }
}
