#version 120
#extension GL_ARB_shading_language_420pack : require
// Bloom pass 4 (XNA Bloom sample): combines the blurred bright parts (the
// texture SpriteBatch draws, slot 0) with the original scene, which
// BloomComponent binds as GraphicsDevice.Textures[1]; that sampler has no
// entry in the effect's sampler table, so its unit is fixed here.
//@param BloomIntensity float
//@param BaseIntensity float
//@param BloomSaturation float
//@param BaseSaturation float
//@sampler BloomSampler

uniform vec4 ps_uniforms_vec4[4];
uniform sampler2D BloomSampler;
layout(binding = 1) uniform sampler2D BaseSampler;
varying vec4 vTexCoord0;

#define BloomIntensity ps_uniforms_vec4[0].x
#define BaseIntensity ps_uniforms_vec4[1].x
#define BloomSaturation ps_uniforms_vec4[2].x
#define BaseSaturation ps_uniforms_vec4[3].x

// Moves a colour towards or away from its grey value.
vec4 AdjustSaturation(vec4 color, float saturation)
{
	float grey = dot(color.rgb, vec3(0.3, 0.59, 0.11));
	return mix(vec4(grey), color, saturation);
}

void main()
{
	vec4 bloom = texture2D(BloomSampler, vTexCoord0.xy);
	vec4 base = texture2D(BaseSampler, vTexCoord0.xy);

	bloom = AdjustSaturation(bloom, BloomSaturation) * BloomIntensity;
	base = AdjustSaturation(base, BaseSaturation) * BaseIntensity;

	// Darken the base where the bloom is bright, so it does not burn out.
	base *= (1.0 - clamp(bloom, 0.0, 1.0));

	gl_FragColor = base + bloom;
}
