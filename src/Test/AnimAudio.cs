/*
 * Test item that previews a Spine skeleton asset. The first Select creates an animated object and
 * lists its animation names, Select(idx) plays one of them once on track 0, and Deselect destroys
 * the object. CreateAnim builds the GameObject with mesh components and a SkeletonAnimationEx. It
 * turns on normals when any atlas material uses a lit shader, then initializes the skeleton into a
 * posed state.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Spine;

namespace Test
{
    public class AnimAudio : ITestItem
    {

        SkeletonAnimation anim;
        SkeletonDataAsset asset;
        string[] anims;
        public AnimAudio(SkeletonDataAsset asset)
        {
            this.asset = asset;
        }

        public string Name
        {
            get
            {
                string s = asset.name;
                // The name is cut at the last underscore: "Goblin_SkeletonData" becomes "Goblin".
                // A name with no underscore gives -1 here, and Substring throws
                // ArgumentOutOfRangeException.
                int ix = s.LastIndexOf('_');
                return s.Substring(0, ix);
            }
        }

        public void Deselect()
        {
            if (anim)
                GameObject.Destroy(anim.gameObject);
        }

        public string[] Select()
        {
            // After Deselect, the destroyed object tests as false, so the next Select builds a
            // fresh one and rereads the names.
            if (anim)
                return anims;

            anim = CreateAnim(asset);
            anims = anim.Skeleton.Data.Animations.Select(m => m.Name).ToArray();
            return anims;
        }

        public void Select(int idx)
        {
            // Needs a prior Select() call; idx indexes the names that call returned.
            anim.AnimationState.SetAnimation(0, anims[idx], false);
        }

        public static SkeletonAnimation CreateAnim(SkeletonDataAsset skeletonDataAsset)
        {
            // The object's name drops "_SkeletonData" from the asset name, so
            // "Goblin_SkeletonData" gives "SpineEx (Goblin)".
            GameObject godata = new GameObject(string.Format("SpineEx ({0})", skeletonDataAsset.name.Replace("_SkeletonData", "")), typeof(MeshFilter), typeof(MeshRenderer), typeof(SpineEx.SkeletonAnimationEx));
            var anim = godata.GetComponent<SkeletonAnimation>();
            anim.skeletonDataAsset = skeletonDataAsset;

            // normals
            bool normals = false;
            foreach (var a in anim.skeletonDataAsset.atlasAssets)
            {
                foreach (var mat in a.materials)
                {
                    if (mat.shader.name.Contains("Lit"))
                    {
                        normals = true;
                        // This break leaves only the materials loop; the outer loop continues, but
                        // normals stays true.
                        break;
                    }
                }
            }

            anim.addNormals = normals;

            // initialization
            var dataAsset = skeletonDataAsset;
            var data = dataAsset.GetSkeletonData(true);
            // Initializes the component, advances skeleton and state by 1, applies the state and
            // computes world transforms, so the object shows a posed skeleton before its first
            // frame update.
            anim.Initialize(false);
            anim.skeleton.Update(1f);
            anim.state.Update(1f);
            anim.state.Apply(anim.skeleton);
            anim.skeleton.UpdateWorldTransform();

            return anim;
        }
    }
}
