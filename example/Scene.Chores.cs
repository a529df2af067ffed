using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        static void BuildChores(GameObject game, Transform player)
        {
        }
    }
}
