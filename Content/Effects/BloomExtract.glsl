// Bloom pass 1 (XNA Bloom sample): keeps only the parts of the scene
// brighter than BloomThreshold, rescaled back to the 0..1 range.
//@param BloomThreshold float
//@sampler TextureSampler

uniform vec4 ps_uniforms_vec4[1];
uniform sampler2D TextureSampler;
varying vec4 vTexCoord0;

#define BloomThreshold ps_uniforms_vec4[0].x

void main()
{
	vec4 c = texture2D(TextureSampler, vTexCoord0.xy);
	gl_FragColor = clamp((c - BloomThreshold) / (1.0 - BloomThreshold), 0.0, 1.0);
}
