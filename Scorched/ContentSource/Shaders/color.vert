// Coloured vertices (VertexPositionColor, VertexPositionNormalColored) placed by world, view
// and proj.
#include "fixup.glsl"
attribute vec3 inPosition;
attribute vec4 inColor;
varying vec4 vColor;
varying vec3 vWorldPos;

void main()
{
    vec4 worldPos = vec4(inPosition, 1.0) * world;
    vWorldPos = worldPos.xyz;
    vColor = inColor;
    emit(worldPos * view * proj);
}
