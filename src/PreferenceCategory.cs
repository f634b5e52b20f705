/*
 * Bit flags for groups of settings. Gameplay and Video each combine two bits, and Everything sets
 * all 31 non-sign bits.
 */
using System;

namespace ObraNex.ENA4
{
    [Flags]
    public enum PreferenceCategory
    {
        Nothing = 0,
        Player = 0x00000001,
        VideoScreen = 0x00000002,
        VideoQuality = 0x00000004,
        Audio = 0x00000008,
        Input = 0x00000010,
        ControlMaps = 0x00000020,
        Interface = 0x00000040,

        Gameplay = Player | Input,
        Video = VideoScreen | VideoQuality,
        Everything = 0x7FFFFFFF
    }
}
