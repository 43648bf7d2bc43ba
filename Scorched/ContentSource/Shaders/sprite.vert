// SpriteBatch vertices (VertexPositionColorTexture) placed by MatrixTransform.
#include "fixup.glsl"
attribute vec3 inPosition;
attribute vec4 inColor;
attribute vec2 inTexCoord;
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
    vColor = inColor;
    vTexCoord = inTexCoord;
    emit(vec4(inPosition, 1.0) * MatrixTransform);
}
