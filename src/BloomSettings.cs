using System.Collections.Generic;

namespace IonBall
{
    /// <summary>
    /// The settings of the bloom post-process: which part of the picture glows, how far and how strongly.
    /// </summary>
    public class BloomSettings
    {
        /// <summary>
        /// Brightness (0 to 1) above which a pixel blooms: 0 makes the whole picture bloom, 1 only pure white.
        /// </summary>
        public readonly float BloomThreshold;

        /// <summary>
        /// How much the bloom is blurred.
        /// </summary>
        public readonly float BlurAmount;

        /// <summary>
        /// How strongly the bloom is added to the picture.
        /// </summary>
        public readonly float BloomIntensity;

        /// <summary>
        /// How strongly the picture itself is kept.
        /// </summary>
        public readonly float BaseIntensity;

        /// <summary>
        /// Colour saturation of the bloom: 0 grey, 1 unchanged, above 1 more colourful.
        /// </summary>
        public readonly float BloomSaturation;

        /// <summary>
        /// Colour saturation of the picture itself.
        /// </summary>
        public readonly float BaseSaturation;

        /// <summary>
        /// The fields are readonly, so a preset can only change by replacing its dictionary entry.
        /// Looking up a key other than 10 or 11 throws KeyNotFoundException.
        /// </summary>
        public BloomSettings(float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            // Used as the Gaussian deviation in the blur weights, so it must be above zero.
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// The presets the scenes pick from, by number: 10 for the title and the game, 11 for the end sequence.
        /// </summary>
        public static Dictionary<int, BloomSettings> PresetSettings = new Dictionary<int, BloomSettings>
        {
            //                      Thresh  Blur Bloom  Base  BloomSat BaseSat
            { 10, new BloomSettings(0.4f,   3,   1.2f,  1,    1.2f,    1) },
            { 11, new BloomSettings(0.3f,   5,   1.5f,  1,    0.8f,    1) },
        };
    }
}
