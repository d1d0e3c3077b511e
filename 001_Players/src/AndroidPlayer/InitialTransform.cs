/*
 * Holds a view's starting translation, rotation and alpha, as computed by PresentationBuilder.
 */
namespace AndroidPlayer;

public class InitialTransform
{
    public float TranslationX { get; set; }
    public float TranslationY { get; set; }
    public float Rotation { get; set; }
    public float Alpha { get; set; }
}
