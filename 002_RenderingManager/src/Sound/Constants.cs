/*
 * Names three device kinds and keeps one static string-to-int dictionary each for wave, MIDI and
 * aux controls.
 */
using System.Collections.Generic;
namespace Trinity.Services.RenderingManager.Sound
{
    public enum DeviceTypes
    {
        Wave,
        Aux,
        Midi
    }
    internal class Constants
    {

        internal static Dictionary<string, int> m_dictWaveControl;
        internal static Dictionary<string, int> m_dictMidiControl;
        internal static Dictionary<string, int> m_dictAuxControl;


        
    }
}
