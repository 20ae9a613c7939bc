/*
 * Scene events type that adds no members of its own to BsCustomSceneEvents.
 */
using UnityEngine;

public class BsTestSceneEvents : BsCustomSceneEvents {
}
