using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        /// <summary>
        /// What the flow needs beyond the Game object: the house's lights, which the morning puts
        /// out. Built after every group's props, so their lights are among them.
        /// </summary>
        static void BuildFlow(GameObject game, Transform player)
        {
            game.GetComponent<GameFlow>().InteriorLights = house.GetComponentsInChildren<Light>(true);
        }
    }
}
