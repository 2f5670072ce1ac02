/*
 * Keeps a paper material's texture in step with area progress: codes, paper_Completed_Tex and
 * paper_NotCompleted_Tex are parallel lists, and UpdateClipboard picks the texture for a code.
 * Transition snapshots that texture onto a separate page and plays it; Start zeroes local
 * positions and hides that page.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class Clipboard : MonoBehaviour
    {
        public List<Texture2D> paper_Completed_Tex;
        public List<Texture2D> paper_NotCompleted_Tex;
        /// <summary>
        /// codes[i] selects entry i of both texture lists; with duplicate codes the first match
        /// wins.
        /// </summary>
        public List<int> codes;
        public Material paper_Mat;
        public Material paperTransition_Mat;

        public SequenceObject transitionPage;
        public SequenceObject clipboardSequence;

        public void Start()
        {
            clipboardTrans.localPosition = Vector3.zero;
            paperMainTrans.localPosition = Vector3.zero;
            if (paperTrans)
            {
                paperTrans.localPosition = Vector3.zero;
            }
            if(transitionPage)
                transitionPage.gameObject.SetActive(false);
        }

        public void Transition()
        {
            // Copied at call time, so the transition page keeps the current paper even if
            // UpdateClipboard swaps it afterward.
            paperTransition_Mat.mainTexture = paper_Mat.mainTexture;
            transitionPage.gameObject.SetActive(true);
            transitionPage.Play(true);
        }


        public void UpdateClipboard(int code, bool areaCompleted, bool transition)
        {
            int index = codes.IndexOf(code);

            // An unknown code leaves the material unchanged.
            if (index != -1)
            {
                paper_Mat.mainTexture = areaCompleted ? paper_Completed_Tex[index] : paper_NotCompleted_Tex[index];
            }
        }

        public void PlayClipboard(bool play)
        {
            clipboardSequence.Play(play);
        }

        public Transform clipboardTrans;
        public Transform paperMainTrans;
        public Transform paperTrans;
    }
}
