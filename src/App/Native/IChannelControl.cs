/*
 * Declares the operations for a playable channel or channel group: playback state, volume, pitch,
 * mute, mix levels and matrices, clock-based delays and fades, an ordered effect chain, 3D
 * placement, and an opaque user pointer. Every member returns a ResultCode and hands values back
 * through out or ref parameters, so a caller checks the code before using any output.
 */
using Core;
using System;

namespace App.Native
{
    internal interface IChannelControl
    {
        ResultCode GetSystemObject(out SystemHandle system);
        ResultCode Stop();
        ResultCode SetPaused(bool paused);
        ResultCode GetPaused(out bool paused);
        ResultCode SetVolume(float volume);
        ResultCode GetVolume(out float volume);
        ResultCode SetVolumeRamp(bool ramp);
        ResultCode GetVolumeRamp(out bool ramp);
        ResultCode GetAudibility(out float audibility);
        ResultCode SetPitch(float pitch);
        ResultCode GetPitch(out float pitch);
        ResultCode SetMute(bool mute);
        ResultCode GetMute(out bool mute);
        ResultCode SetReverbProperties(int instance, float wet);
        ResultCode GetReverbProperties(int instance, out float wet);
        ResultCode SetLowPassGain(float gain);
        ResultCode GetLowPassGain(out float gain);
        ResultCode SetMode(FeatureFlags mode);
        ResultCode GetMode(out FeatureFlags mode);
        /// <summary>
        /// The callback receives the channel as a raw IntPtr, along with two IntPtr command-data
        /// values whose meaning depends on the ChannelControlCallbackType passed with them.
        /// </summary>
        ResultCode SetCallback(ChannelControlCallback callback);
        ResultCode IsPlaying(out bool isPlaying);
        ResultCode SetPan(float pan);
        ResultCode SetMixLevelsOutput(float frontLeft, float frontRight, float center, float lfe, float surroundLeft, float surroundRight, float backLeft, float backRight);
        /// <summary>
        /// Only the first levelCount entries of levels are meant to be read, so the array may be
        /// longer than the count.
        /// </summary>
        ResultCode SetMixLevelsInput(float[] levels, int levelCount);
        /// <summary>
        /// The matrix is passed flat as one float array. Its shape comes from outChannels and
        /// inChannels, and inChannelHop is a separate int that gives the row step.
        /// </summary>
        ResultCode SetMixMatrix(float[] matrix, int outChannels, int inChannels, int inChannelHop);
        /// <summary>
        /// On the get side, the channel counts come back through out, while the caller still
        /// supplies both the array and inChannelHop.
        /// </summary>
        ResultCode GetMixMatrix(float[] matrix, out int outChannels, out int inChannels, int inChannelHop);
        /// <summary>
        /// Both the channel's own clock and its parent's clock are returned, as ulong values of the
        /// same kind that SetDelay and the fade-point methods take.
        /// </summary>
        ResultCode GetDspClock(out ulong dspClock, out ulong parentClock);
        ResultCode SetDelay(ulong startClock, ulong endClock, bool stopChannels);
        ResultCode GetDelay(out ulong startClock, out ulong endClock);
        /// <summary>
        /// This overload also reports stopChannels, matching the three values that SetDelay
        /// accepts; the two-out overload leaves that value out.
        /// </summary>
        ResultCode GetDelay(out ulong startClock, out ulong endClock, out bool stopChannels);
        ResultCode AddFadePoint(ulong clock, float volume);
        ResultCode SetFadePointRamp(ulong clock, float volume);
        ResultCode RemoveFadePoints(ulong startClock, ulong endClock);
        /// <summary>
        /// pointCount is passed by ref, so it carries a count in and a count out, next to the
        /// caller-supplied clocks and volumes arrays.
        /// </summary>
        ResultCode GetFadePoints(ref uint pointCount, ulong[] clocks, float[] volumes);
        /// <summary>
        /// These members locate effects by int position. ChannelControlDspIndex declares the
        /// negative values Head (-1), Fader (-2) and Tail (-3), which sit apart from any
        /// non-negative position.
        /// </summary>
        ResultCode GetDsp(int index, out Dsp dsp);
        ResultCode AddDsp(int index, Dsp dsp);
        ResultCode RemoveDsp(Dsp dsp);
        ResultCode GetDspCount(out int count);
        ResultCode SetDspIndex(Dsp dsp, int index);
        ResultCode GetDspIndex(Dsp dsp, out int index);
        /// <summary>
        /// The vectors are passed by ref, so callers must pass variables rather than temporaries.
        /// </summary>
        ResultCode Set3DAttributes(ref Vector3Float position, ref Vector3Float velocity);
        ResultCode Get3DAttributes(out Vector3Float position, out Vector3Float velocity);
        ResultCode Set3DMinMaxDistance(float minDistance, float maxDistance);
        ResultCode Get3DMinMaxDistance(out float minDistance, out float maxDistance);
        ResultCode Set3DConeSettings(float insideAngle, float outsideAngle, float outsideVolume);
        ResultCode Get3DConeSettings(out float insideAngle, out float outsideAngle, out float outsideVolume);
        ResultCode Set3DConeOrientation(ref Vector3Float orientation);
        ResultCode Get3DConeOrientation(out Vector3Float orientation);
        /// <summary>
        /// A ref to one Vector3Float plus pointCount points at the first element of a contiguous
        /// run of points. The getter returns only a raw IntPtr and a count.
        /// </summary>
        ResultCode Set3DCustomRolloff(ref Vector3Float points, int pointCount);
        ResultCode Get3DCustomRolloff(out IntPtr points, out int pointCount);
        ResultCode Set3DOcclusion(float directOcclusion, float reverbOcclusion);
        ResultCode Get3DOcclusion(out float directOcclusion, out float reverbOcclusion);
        ResultCode Set3DSpread(float angle);
        ResultCode Get3DSpread(out float angle);
        ResultCode Set3DLevel(float level);
        ResultCode Get3DLevel(out float level);
        ResultCode Set3DDopplerLevel(float level);
        ResultCode Get3DDopplerLevel(out float level);
        ResultCode Set3DDistanceFilter(bool custom, float customLevel, float centerFrequency);
        ResultCode Get3DDistanceFilter(out bool custom, out float customLevel, out float centerFrequency);
        ResultCode SetUserData(IntPtr userData);
        ResultCode GetUserData(out IntPtr userData);
    }
}
