/*
 * Turns the Beacon on the same object into a fixed signal waypoint after waiting one frame. It
 * sets the beacon's label and ping type, hides its first child and removes its Pickupable.
 */
using UnityEngine;
using System.Collections;

namespace CallOfTheVoid.Mono.Narrative
{
    public class StoryWaypointSetter : MonoBehaviour
    {
        #region[Declarations]

        public string beaconLabel;

        #endregion

        #region[UnityMessages]

        private IEnumerator Start()
        {
            yield return null;

            var beacon = GetComponent<Beacon>();

            beacon.beaconLabel.SetLabel(beaconLabel);
            beacon.beaconLabel.pingInstance.SetType(PingType.Signal);

            beacon.gameObject.transform.GetChild(0).gameObject.SetActive(false);

            // Removing Pickupable keeps the beacon from being picked up.
            Destroy(beacon.gameObject.GetComponent<Pickupable>());
        }

        #endregion
    }
}
