// Included by every vertex shader. MonoGame sets posFixup; emit() turns a Direct3D-style clip
// position (XNA matrices) into an OpenGL one, flipping Y while a render target is bound.
uniform vec4 posFixup;

void emit(vec4 position)
{
    gl_Position = position;
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * position.ww;
    gl_Position.z = position.z * 2.0 - position.w;
}
