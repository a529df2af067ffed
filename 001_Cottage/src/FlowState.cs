/*
 * Game flow stages; the window jumpscare acts only during Night.
 */
namespace Cottage
{
    public enum FlowState { Menu, Intro, Night, Morning, Summary, Failed }
}
