// Menu logo with flames: back flames show where the logo is clear, front flames over it.
// Flame positions and heights are in logo pixels. Output is premultiplied (BlendState.AlphaBlend).
varying vec4 vColor;
varying vec2 vTexCoord;

// 1 at a flame's centre, fading to 0 at its edge (height tall, a third as wide).
float flame(vec2 pixel, vec2 position, float height)
{
    vec2 d = (pixel - position) / max(vec2(0.35, 0.5) * height, 0.001);
    return height > 0.0 ? max(0.0, 1.0 - length(d)) : 0.0;
}

void main()
{
    vec2 pixel = vTexCoord * vec2(imgWidth, imgHeight);
    float front = 0.0;
    float back = 0.0;
    for (int i = 0; i < frontFlamePos_count; i++)
        front += flame(pixel, frontFlamePos(i), frontFlameHeights(i));
    for (int i = 0; i < backFlamePos_count; i++)
        back += flame(pixel, backFlamePos(i), backFlameHeights(i));
    vec4 fire = vec4(1.0, 0.45, 0.1, 1.0);
    vec4 color = texture2D(logoTexture, vTexCoord);
    color = mix(color, fire, min(back, 1.0) * (1.0 - color.a));
    color = mix(color, fire, 0.6 * min(front, 1.0));
    gl_FragColor = color * vColor;
}
