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

        public BloomSettings(float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// The presets the scenes pick from: 10 for the title and the game, 11 for the end sequence.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Thresh  Blur Bloom  Base  BloomSat BaseSat
            new BloomSettings(0.25f,  4,   1.25f, 1,    1,       1),
            new BloomSettings(0,      3,   1,     1,    1,       1),
            new BloomSettings(0.5f,   8,   2,     1,    0,       1),
            new BloomSettings(0.25f,  4,   2,     1,    2,       0),
            new BloomSettings(0,      2,   1,     0.1f, 1,       1),
            new BloomSettings(0.5f,   2,   1,     1,    1,       1),
            new BloomSettings(0.1f,   4,   2,     1,    1,       1),
            new BloomSettings(0.3f,   6,   1.5f,  1,    1,       1),
            new BloomSettings(0.6f,   3,   0.5f,  1,    1,       1),
            new BloomSettings(1,      1,   0,     1,    1,       1),
            new BloomSettings(0.4f,   3,   1.2f,  1,    1.2f,    1),
            new BloomSettings(0.3f,   5,   1.5f,  1,    0.8f,    1),
        };
    }
}
