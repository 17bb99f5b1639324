// Bloom passes 2 and 3 (XNA Bloom sample): a 15-tap gaussian blur along the
// direction that BloomComponent puts into SampleOffsets, weighted by SampleWeights.
//@param SampleOffsets float2 15
//@param SampleWeights float 15
//@sampler TextureSampler

uniform vec4 ps_uniforms_vec4[30];
uniform sampler2D TextureSampler;
varying vec4 vTexCoord0;

void main()
{
	vec4 c = vec4(0.0);
	for (int i = 0; i < 15; i++)
	{
		c += texture2D(TextureSampler, vTexCoord0.xy + ps_uniforms_vec4[i].xy) * ps_uniforms_vec4[15 + i].x;
	}
	gl_FragColor = c;
}
