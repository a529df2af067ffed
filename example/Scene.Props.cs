using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        /// <summary>Every prop, room by room, grouped by what the player does with them.</summary>
        static void BuildProps(GameObject game, Transform player)
        {
            BuildHearth(game, player);
            BuildChores(game, player);
            BuildHouse(game, player);
            BuildDoorway(game, player);
            BuildFlow(game, player);
        }
    }
}
