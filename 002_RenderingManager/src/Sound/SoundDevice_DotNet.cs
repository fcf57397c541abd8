/*
 * Controls the volume of a Windows multimedia output device of one of three kinds, routing each
 * call to the matching waveOut, aux or midiOut volume function. Both channel levels travel as one
 * 32-bit value, with left in the low word and right in the high word, split and joined by the
 * private helpers. Mute stores the current levels in fields that UnMute later writes back.
 */
using System;

namespace Trinity.Services.RenderingManager.Sound
{
    internal class SoundDevice
    {
        DeviceTypes _type;
        int _deviceID;
        UInt16 _leftVol;
        UInt16 _rightVol;
        IntPtr _hwo = IntPtr.Zero;
        bool _muted;

        public SoundDevice(DeviceTypes type)
        {
            _type = type;
        }

        /// <summary>
        /// Reads only the left channel, so a failed read returns 0. Setting writes the same level
        /// to both channels.
        /// </summary>
        public ushort Volumne
        {
            get
            {
                ushort left = 0;
                ushort right = 0;
                GetVolume(ref left, ref right);
                return left;
            }
            set
            {
                SetVolume(value, value);
            }
        }


        public void Mute()
        {
            // A second call returns early so the saved levels are not overwritten with zeros.
            if (_muted) return;
            _leftVol = 0;
            _rightVol = 0;

            // The fields are cleared first so a failed read leaves zeros, which UnMute treats as
            // nothing to restore.
            int ret = GetVolume(ref _leftVol, ref _rightVol);

            if (ret == NativeMethods.MMSYSERR_NOERROR) ret = SetVolume(0, 0);
            // The device counts as muted only when both the read and the zeroing succeed.
            _muted = (ret == NativeMethods.MMSYSERR_NOERROR);


        }

        public void UnMute()
        {
            _muted = false;
            // Skipped when both saved levels are zero, but the flag is cleared anyway.
            if ((_leftVol > 0) || (_rightVol > 0))
            {
                int ret = SetVolume(_leftVol, _rightVol);
            }
        }

        int GetVolume(ref UInt16 volLeft, ref UInt16 volRight)
        {
            UInt32 stereoVol = 0;
            int result = 9999;

            switch (_type)
            {
                case DeviceTypes.Wave:
                    result = NativeMethods.waveOutGetVolume(_hwo, out stereoVol);
                    break;
                case DeviceTypes.Aux:
                    result = NativeMethods.auxGetVolume(_deviceID, out stereoVol);
                    break;
                case DeviceTypes.Midi:
                    result = NativeMethods.midiOutGetVolume(_hwo, out stereoVol);
                    break;

            }
            // On failure, including an unlisted type that keeps the initial value, the outputs are
            // left untouched.
            if (result != NativeMethods.MMSYSERR_NOERROR) return result;

            volLeft = (ushort)(stereoVol & 0xFFFF);
            volRight = (ushort)(stereoVol >> 16);
            return NativeMethods.MMSYSERR_NOERROR;
        }

        int SetVolume(ushort volLeft, ushort volRight)
        {
            // For example, left 0x8000 and right 0xFFFF pack to 0xFFFF8000.
            UInt32 stereoVol = (UInt32)((volLeft & 0xFFFF) | (volRight << 16));
            switch (_type)
            {
                case DeviceTypes.Wave:
                    return NativeMethods.waveOutSetVolume(_hwo, stereoVol);
                case DeviceTypes.Aux:
                    return NativeMethods.auxSetVolume(_deviceID, stereoVol);
                case DeviceTypes.Midi:
                    return NativeMethods.midiOutSetVolume(_hwo, stereoVol);
            }
            // Reached only for an unlisted type, so no native call is made.
            return NativeMethods.MMSYSERR_NOERROR;
        }
    }
}
