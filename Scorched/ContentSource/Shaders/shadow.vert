// Terrain seen from the sun, for the shadow map.
#include "fixup.glsl"
attribute vec3 inPosition;
varying vec2 vDepth;

void main()
{
    vec4 position = vec4(inPosition, 1.0) * sunWorldViewProj;
    vDepth = position.zw;
    emit(position);
}
