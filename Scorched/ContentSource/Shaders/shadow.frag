// Depth from the sun (0..1) packed into 24 bits of RGB; alpha stays 1 so no blend state can
// mix it with the white the map is cleared to.
varying vec2 vDepth;

void main()
{
    vec3 bytes = fract(vDepth.x / vDepth.y * vec3(1.0, 255.0, 65025.0));
    bytes -= bytes.yzz * vec3(1.0 / 255.0, 1.0 / 255.0, 0.0);
    gl_FragColor = vec4(bytes, 1.0);
}
