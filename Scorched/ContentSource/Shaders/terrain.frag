// Terrain: ground textures mixed by the vertex colour (r dirt, g lava, b plastic, a molten
// lava, none of them = normal ground), lit by the sun (shadow map), explosions and the aim line.
varying vec4 vColor;
varying vec3 vNormal;
varying vec3 vWorldPos;
varying vec4 vSunPos;

// 1 where the sun reaches this point, 0 where the shadow map holds something nearer the sun.
float sunlight()
{
    vec3 p = vSunPos.xyz / vSunPos.w;
    vec2 uv = vec2(0.5 + 0.5 * p.x, 0.5 - 0.5 * p.y);
    if (uv != clamp(uv, 0.0, 1.0))
        return 1.0;
    float nearest = dot(texture2D(TextureShadow0, uv).rgb, vec3(1.0, 1.0 / 255.0, 1.0 / 65025.0));
    return p.z - 0.005 > nearest ? 0.0 : 1.0;
}

void main()
{
    vec2 uv = vec2(vWorldPos.x, -vWorldPos.z) / worldSize;
    vec2 wave = lavaMagnitude * sin(cycleRadians + 6.2832 * uv.yx * vec2(lavaWavesY, lavaWavesX));
    vec4 w = vColor;
    vec3 ground = texture2D(TextureNormal0, uv * textureScaleNormal0).rgb * max(0.0, 1.0 - w.r - w.g - w.b - w.a)
        + texture2D(TextureDirt0, uv * textureScaleDirt0).rgb * w.r
        + texture2D(TextureLava0, uv * textureScaleLava0 + wave).rgb * w.g
        + texture2D(TexturePlastic0, uv * textureScalePlastic0).rgb * w.b;
    vec3 glow = texture2D(TextureMoltenLava0, uv * textureScaleMoltenLava0 + wave).rgb * w.a;

    float diffuse = max(dot(normalize(vNormal), normalize(sunPosition - vWorldPos)), 0.0);
    vec3 light = sunLightColor.rgb * (0.45 + 0.55 * diffuse * sunlight());
    for (int i = 0; i < dynLightsPos_count; i++)
    {
        float reach = 2.0 * dynLightsRadius(i);
        if (reach > 0.0)
            light += dynLightsColors(i).rgb * dynLightsIntensity(i) * 0.1
                * max(0.0, 1.0 - distance(vWorldPos, dynLightsPos(i)) / reach);
    }
    vec3 color = ground * light + glow;

    if (aimVisible)
    {
        vec2 direction = normalize(aimDirectionVector.xz);
        vec2 offset = vWorldPos.xz - aimRandomPointOnLine.xz;
        float across = abs(offset.x * direction.y - offset.y * direction.x);
        if (across < aimThickness && dot(vWorldPos.xz - myTankPos.xz, direction) > 0.0)
            color = mix(color, vec3(1.0, 0.3, 0.2), 0.7);
    }
    gl_FragColor = vec4(color * fadeLightness, 1.0);
}
