// Terrain strips (VertexPositionNormalColored): the colour holds the ground type weights.
#include "fixup.glsl"
attribute vec3 inPosition;
attribute vec4 inColor;
attribute vec3 inNormal;
varying vec4 vColor;
varying vec3 vNormal;
varying vec3 vWorldPos;
varying vec4 vSunPos;

void main()
{
    // Drawn in height-map units, as the tanks, shots, cross section and camera are; the world
    // matrix (the height map scaled to WorldSize) only reaches the sun's matrix for the shadows.
    vec4 worldPos = vec4(inPosition, 1.0);
    vWorldPos = worldPos.xyz;
    vNormal = (vec4(inNormal, 0.0) * worldInverseTranspose).xyz;
    vColor = inColor;
    vSunPos = vec4(inPosition, 1.0) * sunWorldViewProj;
    emit(worldPos * view * proj);
}
