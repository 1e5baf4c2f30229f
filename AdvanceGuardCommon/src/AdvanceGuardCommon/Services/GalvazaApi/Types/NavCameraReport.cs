/*
 * Wraps a deserialized camera report together with a position in its Camera array. The second
 * constructor reuses the same raw report with a new index, so several wrappers can each point at a
 * different camera of one report. The first constructor leaves Index at 0. CameraByIndex returns
 * null for a position past the array end, and HasExternalCameraId relies on that null check.
 */
using AdvanceGuardCommon.Extensions;
using System;

namespace AdvanceGuardCommon.Services.GalvazaApi.Types
{
    public class NavCameraReport
    {
        public CameraReport.CameraReport RawCameraReport { get; }
        public ushort Index { get; }
        public CameraReport.CameraType CameraByIndex
        {
            get
            {
                if (Index >= RawCameraReport.Camera.Length) { return null; }
                return RawCameraReport.Camera[Index];
            }
        }

        public NavCameraReport(CameraReport.CameraReport cameraReport)
        {
            RawCameraReport = cameraReport;
        }

        public NavCameraReport(NavCameraReport cameraReport, ushort index)
        {
            RawCameraReport = cameraReport.RawCameraReport;
            Index = index;
        }

        /// <summary>
        /// Checks the index passed in, not Index; an index past the array end gives false.
        /// </summary>
        public bool HasAlarmKey(ushort index)
        {
            var setValue = false;
            if (index < RawCameraReport.Camera.Length)
            {
                setValue = RawCameraReport.Camera[index].AlarmKey.IsValid();
            }
            return setValue;
        }

        public bool HasExternalCameraId
        {
            get
            {
                var setValue = false;
                if (CameraByIndex != null)
                {
                    setValue = CameraByIndex.ExternalCameraId.IsValid();
                }
                return setValue;
            }
        }
    }
}
