/*
 * Caption display choice with three values: Off, On, Directional.
 */
namespace Cottage
{
    public enum CaptionMode { Off, On, Directional }
}
