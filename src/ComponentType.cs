/// <summary>
/// The component CustomizeUI tints.
/// </summary>
public enum ComponentType
{
    Image,
    Text,
    RawImage,
    SpriteRenderer
}
