/*
 * Plain settings for the response to one hit: a sound, a device feedback kind, and camera and HUD
 * effects. Each effect has an intensity and two ease types and durations, the second set suffixed
 * To. The HUD can also show an optional border image.
 */
using Ixtarex.Util;

namespace Game.Gameplay.Components.BeatFeedback
{
    public class BeatFeedback
    {
        public string Sound { get; set; }

        public CameraFeedbackType CameraFeedback { get; set; }
        public FeedbackEase.EaseType CameraFeedbackEase { get; set; }
        public FeedbackEase.EaseType CameraFeedbackEaseTo { get; set; }
        public int CameraFeedbackDuration { get; set; }
        public int CameraFeedbackDurationTo { get; set; }
        public float CameraFeedbackIntensity { get; set; }

        public DeviceFeedbackType DeviceFeedback { get; set; }

        public HUDFeedbackType HUDFeedback { get; set; }
        public FeedbackEase.EaseType HUDFeedbackEase { get; set; }
        public FeedbackEase.EaseType HUDFeedbackEaseTo { get; set; }
        public int HUDFeedbackDuration { get; set; }
        public int HUDFeedbackDurationTo { get; set; }
        public float HUDFeedbackIntensity { get; set; }
        public bool HUDShowBorders { get; set; }
        /// <summary>
        /// The attribute marks this as an image file name filtered to PNG and TGA; the empty
        /// default means no image is set.
        /// </summary>
        [FileName("ImagePath", "*.png;*.tga")]
        public string HUDBordersImage { get; set; } = "";
    }
}
