// Cross section: red = position along the strip, green = height / 100. A gradient from
// colorBottom to colorTop by height, times the detail texture.
varying vec4 vColor;

void main()
{
    vec2 uv = vec2(vColor.r * textureWidthHeightRation, vColor.g) * textureScaleDetail0;
    vec4 color = mix(colorBottom, colorTop, vColor.g) * texture2D(TextureDetail0, uv);
    gl_FragColor = vec4(color.rgb * lightness, 1.0);
}
