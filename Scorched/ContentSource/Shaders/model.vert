// Model mesh parts (VertexPositionNormalTexture) placed by world, view and proj, or by WVP.
#include "fixup.glsl"
#ifndef WVP
#define WVP (world * view * proj)
#endif
attribute vec3 inPosition;
attribute vec3 inNormal;
attribute vec2 inTexCoord;
varying vec2 vTexCoord;
varying vec3 vNormal;
varying vec3 vWorldPos;
// Model position turned like the model, in units of its X scale (its centre is at 0).
varying vec3 vLocal;

void main()
{
    vWorldPos = (vec4(inPosition, 1.0) * world).xyz;
    vNormal = (vec4(inNormal, 0.0) * world).xyz;
    vLocal = (vec4(inPosition, 0.0) * world).xyz / length((vec4(1.0, 0.0, 0.0, 0.0) * world).xyz);
    vTexCoord = inTexCoord;
    emit(vec4(inPosition, 1.0) * WVP);
}
