// Stand-in for Unity (UnityEngine), not the engine: plain values, no rendering.
namespace UnityEngine;

public class Texture2D;

public enum TextAnchor { MiddleLeft }

public record struct Vector2(float x, float y);

/// <summary>
/// Equality here is exact, unlike Unity's Vector3 ==, which allows tiny differences.
/// </summary>
public record struct Vector3(float x, float y, float z);

public record struct Rect(float x, float y, float width, float height);
