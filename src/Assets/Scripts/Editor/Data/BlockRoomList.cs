/*
 * A string list compared by value: two lists are equal only when their counts match and their
 * items are equal pairwise, in order.
 */
using System;
using System.Collections.Generic;

namespace ProceduralDungeon {
    public class BlockRoomList : List<string> {
        public BlockRoomList(int capacity) : base(capacity) { }

        public override bool Equals (object obj) {
            if(!(obj is BlockRoomList))
                return false;
            BlockRoomList o = obj as BlockRoomList;
            if(o.Count != Count)
                return false;
            for(int i = 0; i < Count; i++) {
                if(!this[i].Equals(o[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode () {
            // Summing the item hashes gives equal lists equal hashes; reordered lists share a hash
            // but still compare unequal.
            int sum = 0;
            foreach(var item in this) {
                sum += item.GetHashCode();
            }
            return sum;
        }
    }
}
