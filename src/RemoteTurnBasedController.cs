/*
 * Turn-based controller that adds nothing beyond its base behaviour; input comes from the given
 * player.
 */
using UnityEngine;



public class RemoteTurnBasedController : TurnBasedController, IController {
    
    public RemoteTurnBasedController (ITurnBasedPlayer<InputState> player) : base (player) {

    }    
    
}
