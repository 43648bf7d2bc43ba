// Shop background: a light in the middle of the screen, lightIntensity bright, fading out at
// lightRadius pixels.
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
    vec2 screen = vec2(screenWidth, screenHeight);
    float light = lightIntensity * max(0.0, 1.0 - distance(vTexCoord * screen, 0.5 * screen) / lightRadius);
    gl_FragColor = vec4(vec3(light), 1.0) * vColor;
}
