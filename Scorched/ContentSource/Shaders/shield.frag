// Shield bubble in SHIELD_COLOR, faint where it faces the camera and stronger at the rim. Only
// heights (-1 bottom .. 1 top) between invisibleBefore and invisibleAfter show. With rows,
// columns and scarcity, only one grid cell in scarcity x scarcity is strong.
varying vec3 vWorldPos;
varying vec3 vLocal;

void main()
{
    vec3 direction = normalize(vLocal);
    if (direction.y < invisibleBefore || direction.y > invisibleAfter)
        discard;
    float facing = abs(dot(normalize(vWorldPos - shieldCenter), normalize(cameraPosition - vWorldPos)));
    float strength = maxAlpha * (0.2 + 0.6 * (1.0 - facing));
#ifdef scarcity
    vec2 cell = floor(vec2((atan(direction.z, direction.x) / 6.2832 + 0.5) * columns,
        acos(clamp(direction.y, -1.0, 1.0)) / 3.1416 * rows));
    if (mod(cell.x, scarcity) + mod(cell.y, scarcity) >= 1.0)
        strength *= 0.25;
#endif
    gl_FragColor = vec4(SHIELD_COLOR * fadeLightness, clamp(strength, 0.0, 1.0));
}
