// Laser beam: red and white pulses running up from the muzzle.
varying vec4 vColor;
varying vec3 vWorldPos;

void main()
{
    float pulse = 0.5 + 0.5 * sin(6.2832 * (0.1 * distance(vWorldPos, muzzlePosition) - animOffset));
    gl_FragColor = vColor * vec4(mix(vec3(1.0, 0.15, 0.1), vec3(1.0, 0.9, 0.8), pulse), 0.85);
}
