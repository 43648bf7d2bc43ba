// Floor around the field: base texture times detail texture, darkened by the time of day.
varying vec3 vWorldPos;

void main()
{
    vec2 uv = vec2(vWorldPos.x, -vWorldPos.z) / worldSize;
    vec3 color = texture2D(TextureBase0, uv * textureScaleBase0).rgb
        * texture2D(TextureDetail0, uv * textureScaleDetail0).rgb;
    gl_FragColor = vec4(color * lightness * fadeLightness, 1.0);
}
