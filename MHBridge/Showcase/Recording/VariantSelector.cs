/*
 * On Awake, writes variant into the Animator integer parameter named by vName, then fires the
 * Animator's Renew trigger.
 */
using UnityEngine;

namespace MHBridge.Showcase.Recording
{
    public class VariantSelector : MonoBehaviour
    {
        public Animator animator;
        public int variant;
        public string vName = "Variant";

        public void Awake()
        {
            animator.SetInteger(vName, variant);
            animator.SetTrigger("Renew");
        }
    }
}
