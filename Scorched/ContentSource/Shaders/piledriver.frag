// Pile driver: a ring of color1 ringHeight high at height currentDepth, the rest faint.
varying vec3 vWorldPos;

void main()
{
    if (invisible)
        discard;
    float ring = step(abs(vWorldPos.y - currentDepth), ringHeight);
    gl_FragColor = vec4(color1.rgb, color1.a * mix(0.25, 1.0, ring));
}
