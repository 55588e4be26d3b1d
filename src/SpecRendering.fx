// Specular shading: diffuse light from the camera position plus a highlight towards it.
float4x4 World;
float4x4 WorldInverseTranspose;
float4x4 View;
float4x4 Projection;
float4 DiffuseColor;
float3 CamPos;

struct VS_IN
{
    float4 Pos : POSITION;
    float4 Normal : NORMAL;
};

struct PS_IN
{
    float4 Pos : SV_POSITION;
    float3 WorldPos : TEXCOORD0;
    float3 Normal : TEXCOORD1;
};

PS_IN VS(VS_IN input)
{
    PS_IN output;
    float4 worldPos = mul(float4(input.Pos.xyz, 1), World);
    output.Pos = mul(mul(worldPos, View), Projection);
    output.WorldPos = worldPos.xyz;
    output.Normal = mul(float4(input.Normal.xyz, 0), WorldInverseTranspose).xyz;
    return output;
}

float4 PS(PS_IN input) : SV_Target
{
    float3 toLight = normalize(CamPos - input.WorldPos);
    float3 normal = normalize(input.Normal);
    float diffuse = saturate(dot(normal, toLight));
    // the light sits at the camera, so the half vector is the direction to the camera
    float specular = pow(diffuse, 32);
    return float4(saturate(DiffuseColor.rgb * (0.2 + 0.8 * diffuse) + specular), DiffuseColor.a);
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_4_0, VS()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_4_0, PS()));
    }
}
