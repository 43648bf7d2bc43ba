// Morph wall: the wall colour, rippling while liquid (partSolid 0), still once solid (1).
varying vec3 vNormal;
varying vec3 vWorldPos;

void main()
{
    float shade = 0.6 + 0.4 * abs(dot(normalize(vNormal), vec3(0.37, 0.86, 0.28)));
    float ripple = (1.0 - partSolid) * 0.15 * sin(6.2832 * (3.0 * vWorldPos.y / maxHeight - animOffset));
    gl_FragColor = vec4(color.rgb * (shade + ripple) * lightness, color.a * alpha);
}
