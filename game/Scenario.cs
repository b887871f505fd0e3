/*
 * Defines a map-area state built from a UiMapArea. Its onStart, onExit and onUpdate overrides are
 * all empty, so the state adds no behaviour of its own.
 */
using UnityEngine;
using game.common;

namespace game
{
  namespace scene
  {
    namespace map
    {
      namespace state
      {
        public class Scenario : MapAreaState
        {
          public Scenario(UiMapArea system) : base(system)
          {
          }

          protected override void onStart()
          {
          }

          protected override void onExit()
          {
          }

          protected override void onUpdate()
          {
          }
        }
      }
    }
  }
}
