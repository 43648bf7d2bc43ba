// Underground view: the drawn texture in earthy tones.
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
    vec4 color = texture2D(Texture, vTexCoord) * vColor;
    gl_FragColor = vec4(vec3(dot(color.rgb, vec3(0.3, 0.59, 0.11))) * vec3(0.8, 0.6, 0.4), color.a);
}
