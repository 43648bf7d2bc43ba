// Explosions on a model: bands blending color1 and color2, moved by animOffset. BAND sets the
// band coordinate; the optional parameters each add their part when the effect declares them.
varying vec3 vWorldPos;
varying vec3 vLocal;
#ifndef BAND
#define BAND (normalize(vLocal).y * 2.0)
#endif

void main()
{
    vec3 direction = normalize(vLocal);
#ifdef invisibleBefore
    // Shown between two angles from the top, 0..pi.
    float angle = acos(clamp(direction.y, -1.0, 1.0));
    if (angle < invisibleBefore || angle > invisibleAfter)
        discard;
#endif
#ifdef invisibleUnderY
    if (vLocal.y < invisibleUnderY)
        discard;
#endif
    vec4 color = mix(color1, color2, 0.5 + 0.5 * sin(6.2832 * (BAND - animOffset)));
#ifdef drawRings
    if (drawRings)
        color.rgb += 0.4 * step(0.9, fract(3.0 * direction.y - animOffset));
#endif
#ifdef alpha
    color.a *= alpha;
#endif
#ifdef sizeFactor
    color.a *= sizeFactor;
#endif
    gl_FragColor = color;
}
