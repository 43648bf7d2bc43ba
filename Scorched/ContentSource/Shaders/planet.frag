// Planet: day colour and clouds where the light falls, night glow on the dark side.
varying vec2 vTexCoord;
varying vec3 vNormal;

void main()
{
    float day = max(dot(normalize(vNormal), normalize(LightDirection)), 0.0);
    float cloud = texture2D(CloudMap, vTexCoord + vec2(time * cloudSpeed, 0.0)).r;
    vec3 ground = texture2D(ColorMap, vTexCoord).rgb * (1.0 - cloud * cloudShadowIntensity);
    vec3 color = mix(ground, vec3(1.0), cloud) * day
        + texture2D(GlowMap, vTexCoord).rgb * (1.0 - day) * (1.0 - cloud)
        + AmbientColor.rgb * AmbientIntensity;
    gl_FragColor = vec4(color * lightness, 1.0);
}
