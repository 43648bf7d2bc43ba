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
    vec4 worldPos = vec4(inPosition, 1.0) * world;
    vWorldPos = worldPos.xyz;
    vNormal = (vec4(inNormal, 0.0) * worldInverseTranspose).xyz;
    vColor = inColor;
    vSunPos = vec4(inPosition, 1.0) * sunWorldViewProj;
    emit(worldPos * view * proj);
}
