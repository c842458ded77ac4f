/*
 * Reports whether a dealer's unlock flag is missing from the dungeon room configuration. A Fungus
 * command writes that result into a boolean flowchart variable.
 */
using UnityEngine;

namespace LordeTo {

public static class UnlockNpc {

    public static bool Locked(Dealer dealer) {
        bool locked = false;

        switch(dealer) {
        case Dealer.Drug:
            locked = ProceduralDungeon.RoomConfiguration.IsAccomplished("drug_unlock");
            break;

        case Dealer.Item:
            locked = ProceduralDungeon.RoomConfiguration.IsAccomplished("item_unlock");
            break;

        case Dealer.Weapon:
            locked = ProceduralDungeon.RoomConfiguration.IsAccomplished("weapon_unlock") 
                || ProceduralDungeon.RoomConfiguration.IsAccomplished("weapon_unlock1");
            break;
        }

        // Inverted: returns true when the flag is not accomplished, and a dealer with no case here
        // also returns true.
        return !locked;
    }

    public static void Lock(Dealer dealer) {
        if (dealer == Dealer.Item) {
            // Only the Item dealer has a flag to remove.
            ProceduralDungeon.RoomConfiguration.RemoveAccomplished("item_unlock");
        }
    }
}

[Fungus.CommandInfo("NPC",
                 "Is NPC Locked",
                 "")]
public class IsNpcLocked : Fungus.Command {

    [SerializeField]
    Dealer dealer;
    [SerializeField]
    [Fungus.VariableProperty(typeof(Fungus.BooleanVariable))]
    Fungus.BooleanVariable locked;

    public override void OnEnter() {
        // Continue is required for the flowchart to move on to its next command.
        locked.Value = UnlockNpc.Locked(dealer);
        Continue();
    }
}

}
