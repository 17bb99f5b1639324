using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
    /// <summary>
    /// Bloom post-process. The scene goes into resolveTarget, its bright parts are extracted and
    /// blurred at half resolution, then they are combined with the scene. Call Initialise first,
    /// then BeginDraw before the scene is drawn and Draw after it.
    /// </summary>
    public class BloomComponent
    {
        public BloomSettings Settings { get { return settings; } set { settings = value; } }
        public IntermediateBuffer ShowBuffer { get { return showBuffer; } set { showBuffer = value; } }


        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }

        /// <summary>
        /// Preset 10 must exist or construction throws KeyNotFoundException.
        /// </summary>
        BloomSettings settings = BloomSettings.PresetSettings[10];

        IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;

        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;

        RenderTarget2D resolveTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        SceneManager m_Manager;

        public BloomComponent(SceneManager manager)
        {
            m_Manager = manager;
        }

        public void Initialise()
        {
            ContentManager content = new ContentManager(m_Manager.Game.Services);
            content.RootDirectory = "Content";


            bloomExtractEffect = content.Load<Effect>("Effects/BloomExtract");
            bloomCombineEffect = content.Load<Effect>("Effects/BloomCombine");
            gaussianBlurEffect = content.Load<Effect>("Effects/GaussianBlur");
            

            

            GraphicsDevice device = m_Manager.GraphicsDevice;
            PresentationParameters pp = device.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;

            // Full back-buffer size, with depth, so the scene drawn into it can depth-test.
            resolveTarget = new RenderTarget2D(device, width, height, false, format, DepthFormat.Depth24);

            // Half size makes the blur cheaper and wider on screen: 1280x720 blurs at 640x360.
            width /= 2;
            height /= 2;

            // DiscardContents means the contents are not kept across target switches, so every
            // pass redraws its whole target.
            renderTarget1 = new RenderTarget2D(device, width, height, false, format, DepthFormat.None, 2, RenderTargetUsage.DiscardContents);
            renderTarget2 = new RenderTarget2D(device, width, height, false, format, DepthFormat.None, 2, RenderTargetUsage.DiscardContents);
        }

        public void Unload()
        {
            resolveTarget.Dispose();
            renderTarget1.Dispose();
            renderTarget2.Dispose();
        }

        public void BeginDraw()
        {
            // Draw the scene into a texture, so that it can be
            // used as input data for the post-processing.
            m_Manager.GraphicsDevice.SetRenderTarget(resolveTarget);
        }

        public void Draw(float elapsed)
        {
            Draw(elapsed, true);
        }

        public void Draw(float elapsed, bool squashViewport)
        { 
            // resolveTarget is unbound first, because it is sampled as a texture in pass 1.
            GraphicsDevice device = m_Manager.GraphicsDevice;

            // Resolve the scene into a texture, so we can
            // use it as input data for the post-processing.
            device.SetRenderTarget(null);

            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);

            DrawFullscreenQuad(resolveTarget, renderTarget1, bloomExtractEffect, IntermediateBuffer.PreBloom);

            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to apply a horizontal gaussian blur filter.
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);

            // The blur step of 1 / width is one texel in texture coordinates.
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect, IntermediateBuffer.BlurredHorizontally);

            // Pass 3: draw from rendertarget 2 back into rendertarget 1,
            // using a shader to apply a vertical gaussian blur filter.
            SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);

            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect, IntermediateBuffer.BlurredBothWays);

            // Pass 4: draw both rendertarget 1 and the original scene
            // image back into the main backbuffer, using a shader that
            // combines them to produce the final bloomed result.
            m_Manager.GraphicsDevice.SetRenderTarget(null);
            // Viewport is a struct, so these changes only size the destination rectangles below
            // and are never applied to the device.
            Viewport viewport = device.Viewport;

            if (squashViewport)
                viewport.X = (int)Global.ViewportLeft;
            else
                viewport.X = 0;

            viewport.Y = 0;
            viewport.Width = Global.Resolution.X;
            viewport.Height = Global.Resolution.Y;

            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);

            // Slot 1 gives the combine shader the original scene; SpriteBatch binds the drawn
            // texture to slot 0. The plain scene is drawn first at the origin, then the combined
            // result is drawn opaquely at viewport.X.
            device.Textures[1] = resolveTarget;

            // The back buffer keeps the scene where the combined result does not cover it.
            DrawFullscreenQuad(resolveTarget, 0, 0, viewport.Width, viewport.Height, null, IntermediateBuffer.PreBloom);

            DrawFullscreenQuad(renderTarget1,
                viewport.X, viewport.Y, viewport.Width, viewport.Height,
                bloomCombineEffect,
                IntermediateBuffer.FinalResult);
        }

        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget,
                                          Effect effect, IntermediateBuffer currentBuffer)
        {
            GraphicsDevice device = m_Manager.GraphicsDevice;
            device.SetRenderTarget(renderTarget);

            DrawFullscreenQuad(texture, 0, 0,
                               renderTarget.Width, renderTarget.Height,
                               effect, currentBuffer);

            device.SetRenderTarget(null);
        }

        void DrawFullscreenQuad(Texture2D texture, int left, int top, int width, int height,
                                          Effect effect, IntermediateBuffer currentBuffer)
        {
            // Uses the effect only while showBuffer is at or beyond this pass in enum order.
            // Lowering ShowBuffer turns later passes into plain copies, so that intermediate
            // buffer is what appears. Opaque blending overwrites the target.
            SpriteBatch spriteBatch = m_Manager.Batch;

            // Begin the effect if it is not the final pass and if we are not just
            // showing the results of the pass we are up to
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, showBuffer >= currentBuffer ? effect : null);

            // Draw the quad.
            spriteBatch.Draw(texture, new Rectangle(left, top, width, height), Color.White);
            spriteBatch.End();
        }

        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            // The sample count comes from the effect's array length and must be odd. An even count
            // makes index i * 2 + 2 run past the end: 15 gives the centre plus 7 pairs.
            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // For i = 0 the taps sit 1.5 texels out, for i = 1 at 3.5 texels.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Dividing by the total cancels the Gaussian's leading constant, so only the
                // relative weights matter.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// BlurAmount is the deviation and must be above zero, since 0 yields NaN. With 3, the
        /// weight at n = 3 is e^-0.5 ≈ 0.61 of the centre weight.
        /// </summary>
        float ComputeGaussian(float n)
        {
            float theta = settings.BlurAmount;

            return (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
        
    }

    
}
