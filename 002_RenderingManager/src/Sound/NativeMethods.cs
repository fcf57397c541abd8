/*
 * Declares P/Invoke entry points in winmm.dll that read and set the volume of wave output,
 * auxiliary and MIDI output devices, together with the volume bounds and the MMSYSERR codes those
 * calls return. Each function returns one of these integer codes, and volumes pass as a uint.
 */
using System;
using System.Runtime.InteropServices;

namespace Trinity.Services.RenderingManager.Sound
{
    public class NativeMethods
    {
        public const int MIN_VOLUME = 0;
        /// <summary>
        /// In the packed uint volume the low 16 bits carry the left channel and the high 16 bits
        /// the right, each within 0 to 65535.
        /// </summary>
        public const int MAX_VOLUME = 65535;

        public const int MMSYSERR_NOERROR = 0;
        public const int MMSYSERR_BADDEVICEID = 2;
        public const int MMSYSERR_INVALHANDLE = 5;
        public const int MMSYSERR_NODRIVER = 6;
        public const int MMSYSERR_NOMEM = 7;
        public const int MMSYSERR_NOTSUPPORTED = 8;
        public const int MMSYSERR_INVALPARAM = 11;

        [DllImport("winmm.dll")]
        public static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll")]
        public static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);


        [DllImport("winmm.dll")]
        public static extern int auxGetVolume(int uDeviceID, out uint dwVolume);

        [DllImport("winmm.dll")]
        public static extern int auxSetVolume(int uDeviceID, uint dwVolume);

        [DllImport("winmm.dll")]
        public static extern int midiOutGetVolume(IntPtr hmo, out uint dwVolume);

        [DllImport("winmm.dll")]
        public static extern int midiOutSetVolume(IntPtr hmo, uint dwVolume);

    }
}
