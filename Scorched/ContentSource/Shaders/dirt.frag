// Dirt ball: the dirt colour, lighter on top, faded by alpha.
varying vec3 vNormal;

void main()
{
    float shade = 0.6 + 0.4 * normalize(vNormal).y;
    gl_FragColor = vec4(color.rgb * shade, color.a * alpha);
}
