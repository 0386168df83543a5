/*
 * Copies 251 externally driven float fields onto a face actor's rig controls on each pose stage,
 * and can also turn and move the actor's head bone from six more fields. WriteControls packs the
 * fields into an array in ControlRawNames order. Once the MHFace reports it is initialized,
 * ResolveIfNeeded maps each name to a rig-control index through FindRaw and Normalize.
 * RunPoseStage then clamps each value to 0..1 and writes it to its matched index, skipping names
 * that found no match. Head motion goes through SyncHeadMotionOwnership, which reserves or
 * releases the head joint and restores the rest pose when a toggle is switched off, and
 * ApplyHeadMotion, which offsets the bone from the rest pose captured at resolution.
 */
using System;
using System.Text;
using UnityEngine;

namespace MHBridge {
  // Face-clip driver. Its outputs are plain fields the Take Player drives; this component copies them onto the face
  // actor's rig controls and owns the per-character layout, i.e. which rig control each field maps to.
  [DisallowMultipleComponent]
  [RequireComponent(typeof(MHFace))]
  [DefaultExecutionOrder(150)]
  public sealed class MHFaceClipDriver : MHPoseStageBehaviour {
    /// <summary>
    /// Must equal the length of ControlRawNames, the number of control fields and the number of
    /// writes in WriteControls. BuildFieldNames and ResolveIfNeeded index ControlRawNames from 0 to
    /// ControlCount-1, so a shorter array throws IndexOutOfRangeException and any extra names are
    /// ignored.
    /// </summary>
    public const int ControlCount = 251;

    // The runtime resolves each name to the face actor's rig-control index itself (tolerant of the "." vs "_"
    // separator). A name that cannot be found is skipped.
    public static readonly string[] ControlRawNames = new string[] {"CTRL_expressions.browDownL", "CTRL_expressions.browDownR", "CTRL_expressions.browLateralL", "CTRL_expressions.browLateralR", "CTRL_expressions.browRaiseInL", "CTRL_expressions.browRaiseInR", "CTRL_expressions.browRaiseOuterL", "CTRL_expressions.browRaiseOuterR", "CTRL_expressions.earUpL", "CTRL_expressions.earUpR", "CTRL_expressions.eyeBlinkL", "CTRL_expressions.eyeBlinkR", "CTRL_expressions.eyeLidPressL", "CTRL_expressions.eyeLidPressR", "CTRL_expressions.eyeWidenL", "CTRL_expressions.eyeWidenR", "CTRL_expressions.eyeSquintInnerL", "CTRL_expressions.eyeSquintInnerR", "CTRL_expressions.eyeCheekRaiseL", "CTRL_expressions.eyeCheekRaiseR", "CTRL_expressions.eyeFaceScrunchL", "CTRL_expressions.eyeFaceScrunchR", "CTRL_expressions.eyeUpperLidUpL", "CTRL_expressions.eyeUpperLidUpR", "CTRL_expressions.eyeRelaxL", "CTRL_expressions.eyeRelaxR", "CTRL_expressions.eyeLowerLidUpL", "CTRL_expressions.eyeLowerLidUpR", "CTRL_expressions.eyeLowerLidDownL", "CTRL_expressions.eyeLowerLidDownR", "CTRL_expressions.eyeLookUpL", "CTRL_expressions.eyeLookUpR", "CTRL_expressions.eyeLookDownL", "CTRL_expressions.eyeLookDownR", "CTRL_expressions.eyeLookLeftL", "CTRL_expressions.eyeLookLeftR", "CTRL_expressions.eyeLookRightL", "CTRL_expressions.eyeLookRightR", "CTRL_expressions.eyePupilWideL", "CTRL_expressions.eyePupilWideR", "CTRL_expressions.eyePupilNarrowL", "CTRL_expressions.eyePupilNarrowR", "CTRL_expressions.eyeParallelLookDirection", "CTRL_expressions.eyelashesUpINL", "CTRL_expressions.eyelashesUpINR", "CTRL_expressions.eyelashesUpOUTL", "CTRL_expressions.eyelashesUpOUTR", "CTRL_expressions.eyelashesDownINL", "CTRL_expressions.eyelashesDownINR", "CTRL_expressions.eyelashesDownOUTL", "CTRL_expressions.eyelashesDownOUTR", "CTRL_expressions.noseWrinkleL", "CTRL_expressions.noseWrinkleR", "CTRL_expressions.noseWrinkleUpperL", "CTRL_expressions.noseWrinkleUpperR", "CTRL_expressions.noseNostrilDepressL", "CTRL_expressions.noseNostrilDepressR", "CTRL_expressions.noseNostrilDilateL", "CTRL_expressions.noseNostrilDilateR", "CTRL_expressions.noseNostrilCompressL", "CTRL_expressions.noseNostrilCompressR", "CTRL_expressions.noseNasolabialDeepenL", "CTRL_expressions.noseNasolabialDeepenR", "CTRL_expressions.mouthCheekSuckL", "CTRL_expressions.mouthCheekSuckR", "CTRL_expressions.mouthCheekBlowL", "CTRL_expressions.mouthCheekBlowR", "CTRL_expressions.mouthLipsBlowL", "CTRL_expressions.mouthLipsBlowR", "CTRL_expressions.mouthLeft", "CTRL_expressions.mouthRight", "CTRL_expressions.mouthUp", "CTRL_expressions.mouthDown", "CTRL_expressions.mouthUpperLipRaiseL", "CTRL_expressions.mouthUpperLipRaiseR", "CTRL_expressions.mouthLowerLipDepressL", "CTRL_expressions.mouthLowerLipDepressR", "CTRL_expressions.mouthCornerPullL", "CTRL_expressions.mouthCornerPullR", "CTRL_expressions.mouthStretchL", "CTRL_expressions.mouthStretchR", "CTRL_expressions.mouthStretchLipsCloseL", "CTRL_expressions.mouthStretchLipsCloseR", "CTRL_expressions.mouthDimpleL", "CTRL_expressions.mouthDimpleR", "CTRL_expressions.mouthCornerDepressL", "CTRL_expressions.mouthCornerDepressR", "CTRL_expressions.mouthPressUL", "CTRL_expressions.mouthPressUR", "CTRL_expressions.mouthPressDL", "CTRL_expressions.mouthPressDR", "CTRL_expressions.mouthLipsPurseUL", "CTRL_expressions.mouthLipsPurseUR", "CTRL_expressions.mouthLipsPurseDL", "CTRL_expressions.mouthLipsPurseDR", "CTRL_expressions.mouthLipsTowardsUL", "CTRL_expressions.mouthLipsTowardsUR", "CTRL_expressions.mouthLipsTowardsDL", "CTRL_expressions.mouthLipsTowardsDR", "CTRL_expressions.mouthFunnelUL", "CTRL_expressions.mouthFunnelUR", "CTRL_expressions.mouthFunnelDL", "CTRL_expressions.mouthFunnelDR", "CTRL_expressions.mouthLipsTogetherUL", "CTRL_expressions.mouthLipsTogetherUR", "CTRL_expressions.mouthLipsTogetherDL", "CTRL_expressions.mouthLipsTogetherDR", "CTRL_expressions.mouthUpperLipBiteL", "CTRL_expressions.mouthUpperLipBiteR", "CTRL_expressions.mouthLowerLipBiteL", "CTRL_expressions.mouthLowerLipBiteR", "CTRL_expressions.mouthLipsTightenUL", "CTRL_expressions.mouthLipsTightenUR", "CTRL_expressions.mouthLipsTightenDL", "CTRL_expressions.mouthLipsTightenDR", "CTRL_expressions.mouthLipsPressL", "CTRL_expressions.mouthLipsPressR", "CTRL_expressions.mouthSharpCornerPullL", "CTRL_expressions.mouthSharpCornerPullR", "CTRL_expressions.mouthStickyUC", "CTRL_expressions.mouthStickyUINL", "CTRL_expressions.mouthStickyUINR", "CTRL_expressions.mouthStickyUOUTL", "CTRL_expressions.mouthStickyUOUTR", "CTRL_expressions.mouthStickyDC", "CTRL_expressions.mouthStickyDINL", "CTRL_expressions.mouthStickyDINR", "CTRL_expressions.mouthStickyDOUTL", "CTRL_expressions.mouthStickyDOUTR", "CTRL_expressions.mouthLipsStickyLPh1", "CTRL_expressions.mouthLipsStickyLPh2", "CTRL_expressions.mouthLipsStickyLPh3", "CTRL_expressions.mouthLipsStickyRPh1", "CTRL_expressions.mouthLipsStickyRPh2", "CTRL_expressions.mouthLipsStickyRPh3", "CTRL_expressions.mouthLipsPushUL", "CTRL_expressions.mouthLipsPushUR", "CTRL_expressions.mouthLipsPushDL", "CTRL_expressions.mouthLipsPushDR", "CTRL_expressions.mouthLipsPullUL", "CTRL_expressions.mouthLipsPullUR", "CTRL_expressions.mouthLipsPullDL", "CTRL_expressions.mouthLipsPullDR", "CTRL_expressions.mouthLipsThinUL", "CTRL_expressions.mouthLipsThinUR", "CTRL_expressions.mouthLipsThinDL", "CTRL_expressions.mouthLipsThinDR", "CTRL_expressions.mouthLipsThickUL", "CTRL_expressions.mouthLipsThickUR", "CTRL_expressions.mouthLipsThickDL", "CTRL_expressions.mouthLipsThickDR", "CTRL_expressions.mouthLipsThinInwardUL", "CTRL_expressions.mouthLipsThinInwardUR", "CTRL_expressions.mouthLipsThinInwardDL", "CTRL_expressions.mouthLipsThinInwardDR", "CTRL_expressions.mouthLipsThickInwardUL", "CTRL_expressions.mouthLipsThickInwardUR", "CTRL_expressions.mouthLipsThickInwardDL", "CTRL_expressions.mouthLipsThickInwardDR", "CTRL_expressions.mouthCornerSharpenUL", "CTRL_expressions.mouthCornerSharpenUR", "CTRL_expressions.mouthCornerSharpenDL", "CTRL_expressions.mouthCornerSharpenDR", "CTRL_expressions.mouthCornerRounderUL", "CTRL_expressions.mouthCornerRounderUR", "CTRL_expressions.mouthCornerRounderDL", "CTRL_expressions.mouthCornerRounderDR", "CTRL_expressions.mouthUpperLipTowardsTeethL", "CTRL_expressions.mouthUpperLipTowardsTeethR", "CTRL_expressions.mouthLowerLipTowardsTeethL", "CTRL_expressions.mouthLowerLipTowardsTeethR", "CTRL_expressions.mouthUpperLipShiftLeft", "CTRL_expressions.mouthUpperLipShiftRight", "CTRL_expressions.mouthLowerLipShiftLeft", "CTRL_expressions.mouthLowerLipShiftRight", "CTRL_expressions.mouthUpperLipRollInL", "CTRL_expressions.mouthUpperLipRollInR", "CTRL_expressions.mouthUpperLipRollOutL", "CTRL_expressions.mouthUpperLipRollOutR", "CTRL_expressions.mouthLowerLipRollInL", "CTRL_expressions.mouthLowerLipRollInR", "CTRL_expressions.mouthLowerLipRollOutL", "CTRL_expressions.mouthLowerLipRollOutR", "CTRL_expressions.mouthCornerUpL", "CTRL_expressions.mouthCornerUpR", "CTRL_expressions.mouthCornerDownL", "CTRL_expressions.mouthCornerDownR", "CTRL_expressions.mouthCornerWideL", "CTRL_expressions.mouthCornerWideR", "CTRL_expressions.mouthCornerNarrowL", "CTRL_expressions.mouthCornerNarrowR", "CTRL_expressions.jawOpen", "CTRL_expressions.jawLeft", "CTRL_expressions.jawRight", "CTRL_expressions.jawFwd", "CTRL_expressions.jawBack", "CTRL_expressions.jawClenchL", "CTRL_expressions.jawClenchR", "CTRL_expressions.jawChinRaiseDL", "CTRL_expressions.jawChinRaiseDR", "CTRL_expressions.jawChinRaiseUL", "CTRL_expressions.jawChinRaiseUR", "CTRL_expressions.jawChinCompressL", "CTRL_expressions.jawChinCompressR", "CTRL_expressions.jawOpenExtreme", "CTRL_expressions.neckStretchL", "CTRL_expressions.neckStretchR", "CTRL_expressions.neckSwallowPh1", "CTRL_expressions.neckSwallowPh2", "CTRL_expressions.neckSwallowPh3", "CTRL_expressions.neckSwallowPh4", "CTRL_expressions.neckMastoidContractL", "CTRL_expressions.neckMastoidContractR", "CTRL_expressions.neckThroatDown", "CTRL_expressions.neckThroatUp", "CTRL_expressions.neckDigastricDown", "CTRL_expressions.neckDigastricUp", "CTRL_expressions.neckThroatExhale", "CTRL_expressions.neckThroatInhale", "CTRL_expressions.teethUpU", "CTRL_expressions.teethUpD", "CTRL_expressions.teethDownU", "CTRL_expressions.teethDownD", "CTRL_expressions.teethLeftU", "CTRL_expressions.teethLeftD", "CTRL_expressions.teethRightU", "CTRL_expressions.teethRightD", "CTRL_expressions.teethFwdU", "CTRL_expressions.teethFwdD", "CTRL_expressions.teethBackU", "CTRL_expressions.teethBackD", "CTRL_expressions.tongueUp", "CTRL_expressions.tongueDown", "CTRL_expressions.tongueLeft", "CTRL_expressions.tongueRight", "CTRL_expressions.tongueOut", "CTRL_expressions.tongueIn", "CTRL_expressions.tongueBendUp", "CTRL_expressions.tongueBendDown", "CTRL_expressions.tongueTwistLeft", "CTRL_expressions.tongueTwistRight", "CTRL_expressions.tongueTipUp", "CTRL_expressions.tongueTipDown", "CTRL_expressions.tongueTipLeft", "CTRL_expressions.tongueTipRight", "CTRL_expressions.tongueWide", "CTRL_expressions.tongueNarrow", "CTRL_expressions.tonguePress", "CTRL_expressions.tongueRoll", "CTRL_expressions.tongueThick", "CTRL_expressions.tongueThin" };

    // Control fields, in the same order as ControlRawNames.
    [HideInInspector] public float CTRL_expressions_browDownL;
    /// <summary>
    /// Each field's position in this list is its index in WriteControls and in ControlRawNames:
    /// browDownL above is 0, this one is 1, and jawOpen further down is 191.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_browDownR;
    [HideInInspector] public float CTRL_expressions_browLateralL;
    [HideInInspector] public float CTRL_expressions_browLateralR;
    [HideInInspector] public float CTRL_expressions_browRaiseInL;
    [HideInInspector] public float CTRL_expressions_browRaiseInR;
    [HideInInspector] public float CTRL_expressions_browRaiseOuterL;
    [HideInInspector] public float CTRL_expressions_browRaiseOuterR;
    [HideInInspector] public float CTRL_expressions_earUpL;
    [HideInInspector] public float CTRL_expressions_earUpR;
    [HideInInspector] public float CTRL_expressions_eyeBlinkL;
    [HideInInspector] public float CTRL_expressions_eyeBlinkR;
    [HideInInspector] public float CTRL_expressions_eyeLidPressL;
    [HideInInspector] public float CTRL_expressions_eyeLidPressR;
    [HideInInspector] public float CTRL_expressions_eyeWidenL;
    [HideInInspector] public float CTRL_expressions_eyeWidenR;
    [HideInInspector] public float CTRL_expressions_eyeSquintInnerL;
    [HideInInspector] public float CTRL_expressions_eyeSquintInnerR;
    [HideInInspector] public float CTRL_expressions_eyeCheekRaiseL;
    [HideInInspector] public float CTRL_expressions_eyeCheekRaiseR;
    [HideInInspector] public float CTRL_expressions_eyeFaceScrunchL;
    [HideInInspector] public float CTRL_expressions_eyeFaceScrunchR;
    [HideInInspector] public float CTRL_expressions_eyeUpperLidUpL;
    [HideInInspector] public float CTRL_expressions_eyeUpperLidUpR;
    [HideInInspector] public float CTRL_expressions_eyeRelaxL;
    [HideInInspector] public float CTRL_expressions_eyeRelaxR;
    [HideInInspector] public float CTRL_expressions_eyeLowerLidUpL;
    [HideInInspector] public float CTRL_expressions_eyeLowerLidUpR;
    [HideInInspector] public float CTRL_expressions_eyeLowerLidDownL;
    [HideInInspector] public float CTRL_expressions_eyeLowerLidDownR;
    [HideInInspector] public float CTRL_expressions_eyeLookUpL;
    [HideInInspector] public float CTRL_expressions_eyeLookUpR;
    [HideInInspector] public float CTRL_expressions_eyeLookDownL;
    [HideInInspector] public float CTRL_expressions_eyeLookDownR;
    [HideInInspector] public float CTRL_expressions_eyeLookLeftL;
    [HideInInspector] public float CTRL_expressions_eyeLookLeftR;
    [HideInInspector] public float CTRL_expressions_eyeLookRightL;
    [HideInInspector] public float CTRL_expressions_eyeLookRightR;
    [HideInInspector] public float CTRL_expressions_eyePupilWideL;
    [HideInInspector] public float CTRL_expressions_eyePupilWideR;
    [HideInInspector] public float CTRL_expressions_eyePupilNarrowL;
    [HideInInspector] public float CTRL_expressions_eyePupilNarrowR;
    /// <summary>
    /// This is the only eye control without an L/R pair, at index 42; the eyelash controls after it
    /// continue at 43.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_eyeParallelLookDirection;
    [HideInInspector] public float CTRL_expressions_eyelashesUpINL;
    [HideInInspector] public float CTRL_expressions_eyelashesUpINR;
    [HideInInspector] public float CTRL_expressions_eyelashesUpOUTL;
    [HideInInspector] public float CTRL_expressions_eyelashesUpOUTR;
    [HideInInspector] public float CTRL_expressions_eyelashesDownINL;
    [HideInInspector] public float CTRL_expressions_eyelashesDownINR;
    [HideInInspector] public float CTRL_expressions_eyelashesDownOUTL;
    [HideInInspector] public float CTRL_expressions_eyelashesDownOUTR;
    [HideInInspector] public float CTRL_expressions_noseWrinkleL;
    [HideInInspector] public float CTRL_expressions_noseWrinkleR;
    [HideInInspector] public float CTRL_expressions_noseWrinkleUpperL;
    [HideInInspector] public float CTRL_expressions_noseWrinkleUpperR;
    [HideInInspector] public float CTRL_expressions_noseNostrilDepressL;
    [HideInInspector] public float CTRL_expressions_noseNostrilDepressR;
    [HideInInspector] public float CTRL_expressions_noseNostrilDilateL;
    [HideInInspector] public float CTRL_expressions_noseNostrilDilateR;
    [HideInInspector] public float CTRL_expressions_noseNostrilCompressL;
    [HideInInspector] public float CTRL_expressions_noseNostrilCompressR;
    [HideInInspector] public float CTRL_expressions_noseNasolabialDeepenL;
    [HideInInspector] public float CTRL_expressions_noseNasolabialDeepenR;
    /// <summary>
    /// Mouth controls run from here at index 63 through mouthCornerNarrowR at 190.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_mouthCheekSuckL;
    [HideInInspector] public float CTRL_expressions_mouthCheekSuckR;
    [HideInInspector] public float CTRL_expressions_mouthCheekBlowL;
    [HideInInspector] public float CTRL_expressions_mouthCheekBlowR;
    [HideInInspector] public float CTRL_expressions_mouthLipsBlowL;
    [HideInInspector] public float CTRL_expressions_mouthLipsBlowR;
    [HideInInspector] public float CTRL_expressions_mouthLeft;
    [HideInInspector] public float CTRL_expressions_mouthRight;
    [HideInInspector] public float CTRL_expressions_mouthUp;
    [HideInInspector] public float CTRL_expressions_mouthDown;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipRaiseL;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipRaiseR;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipDepressL;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipDepressR;
    [HideInInspector] public float CTRL_expressions_mouthCornerPullL;
    [HideInInspector] public float CTRL_expressions_mouthCornerPullR;
    [HideInInspector] public float CTRL_expressions_mouthStretchL;
    [HideInInspector] public float CTRL_expressions_mouthStretchR;
    [HideInInspector] public float CTRL_expressions_mouthStretchLipsCloseL;
    [HideInInspector] public float CTRL_expressions_mouthStretchLipsCloseR;
    [HideInInspector] public float CTRL_expressions_mouthDimpleL;
    [HideInInspector] public float CTRL_expressions_mouthDimpleR;
    [HideInInspector] public float CTRL_expressions_mouthCornerDepressL;
    [HideInInspector] public float CTRL_expressions_mouthCornerDepressR;
    [HideInInspector] public float CTRL_expressions_mouthPressUL;
    [HideInInspector] public float CTRL_expressions_mouthPressUR;
    [HideInInspector] public float CTRL_expressions_mouthPressDL;
    [HideInInspector] public float CTRL_expressions_mouthPressDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsPurseUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPurseUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsPurseDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPurseDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsTowardsUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsTowardsUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsTowardsDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsTowardsDR;
    [HideInInspector] public float CTRL_expressions_mouthFunnelUL;
    [HideInInspector] public float CTRL_expressions_mouthFunnelUR;
    [HideInInspector] public float CTRL_expressions_mouthFunnelDL;
    [HideInInspector] public float CTRL_expressions_mouthFunnelDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsTogetherUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsTogetherUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsTogetherDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsTogetherDR;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipBiteL;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipBiteR;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipBiteL;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipBiteR;
    [HideInInspector] public float CTRL_expressions_mouthLipsTightenUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsTightenUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsTightenDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsTightenDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsPressL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPressR;
    [HideInInspector] public float CTRL_expressions_mouthSharpCornerPullL;
    [HideInInspector] public float CTRL_expressions_mouthSharpCornerPullR;
    [HideInInspector] public float CTRL_expressions_mouthStickyUC;
    [HideInInspector] public float CTRL_expressions_mouthStickyUINL;
    [HideInInspector] public float CTRL_expressions_mouthStickyUINR;
    [HideInInspector] public float CTRL_expressions_mouthStickyUOUTL;
    [HideInInspector] public float CTRL_expressions_mouthStickyUOUTR;
    [HideInInspector] public float CTRL_expressions_mouthStickyDC;
    [HideInInspector] public float CTRL_expressions_mouthStickyDINL;
    [HideInInspector] public float CTRL_expressions_mouthStickyDINR;
    [HideInInspector] public float CTRL_expressions_mouthStickyDOUTL;
    [HideInInspector] public float CTRL_expressions_mouthStickyDOUTR;
    /// <summary>
    /// The sticky-lip phase controls, indices 129 to 134, have three phases per side, with L before
    /// R.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_mouthLipsStickyLPh1;
    [HideInInspector] public float CTRL_expressions_mouthLipsStickyLPh2;
    [HideInInspector] public float CTRL_expressions_mouthLipsStickyLPh3;
    [HideInInspector] public float CTRL_expressions_mouthLipsStickyRPh1;
    [HideInInspector] public float CTRL_expressions_mouthLipsStickyRPh2;
    [HideInInspector] public float CTRL_expressions_mouthLipsStickyRPh3;
    [HideInInspector] public float CTRL_expressions_mouthLipsPushUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPushUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsPushDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPushDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsPullUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPullUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsPullDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsPullDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinInwardUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinInwardUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinInwardDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThinInwardDR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickInwardUL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickInwardUR;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickInwardDL;
    [HideInInspector] public float CTRL_expressions_mouthLipsThickInwardDR;
    [HideInInspector] public float CTRL_expressions_mouthCornerSharpenUL;
    [HideInInspector] public float CTRL_expressions_mouthCornerSharpenUR;
    [HideInInspector] public float CTRL_expressions_mouthCornerSharpenDL;
    [HideInInspector] public float CTRL_expressions_mouthCornerSharpenDR;
    [HideInInspector] public float CTRL_expressions_mouthCornerRounderUL;
    [HideInInspector] public float CTRL_expressions_mouthCornerRounderUR;
    [HideInInspector] public float CTRL_expressions_mouthCornerRounderDL;
    [HideInInspector] public float CTRL_expressions_mouthCornerRounderDR;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipTowardsTeethL;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipTowardsTeethR;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipTowardsTeethL;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipTowardsTeethR;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipShiftLeft;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipShiftRight;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipShiftLeft;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipShiftRight;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipRollInL;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipRollInR;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipRollOutL;
    [HideInInspector] public float CTRL_expressions_mouthUpperLipRollOutR;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipRollInL;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipRollInR;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipRollOutL;
    [HideInInspector] public float CTRL_expressions_mouthLowerLipRollOutR;
    [HideInInspector] public float CTRL_expressions_mouthCornerUpL;
    [HideInInspector] public float CTRL_expressions_mouthCornerUpR;
    [HideInInspector] public float CTRL_expressions_mouthCornerDownL;
    [HideInInspector] public float CTRL_expressions_mouthCornerDownR;
    [HideInInspector] public float CTRL_expressions_mouthCornerWideL;
    [HideInInspector] public float CTRL_expressions_mouthCornerWideR;
    [HideInInspector] public float CTRL_expressions_mouthCornerNarrowL;
    [HideInInspector] public float CTRL_expressions_mouthCornerNarrowR;
    /// <summary>
    /// Jaw controls start here at index 191, and jawOpenExtreme closes the group at 204.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_jawOpen;
    [HideInInspector] public float CTRL_expressions_jawLeft;
    [HideInInspector] public float CTRL_expressions_jawRight;
    [HideInInspector] public float CTRL_expressions_jawFwd;
    [HideInInspector] public float CTRL_expressions_jawBack;
    [HideInInspector] public float CTRL_expressions_jawClenchL;
    [HideInInspector] public float CTRL_expressions_jawClenchR;
    [HideInInspector] public float CTRL_expressions_jawChinRaiseDL;
    [HideInInspector] public float CTRL_expressions_jawChinRaiseDR;
    [HideInInspector] public float CTRL_expressions_jawChinRaiseUL;
    [HideInInspector] public float CTRL_expressions_jawChinRaiseUR;
    [HideInInspector] public float CTRL_expressions_jawChinCompressL;
    [HideInInspector] public float CTRL_expressions_jawChinCompressR;
    [HideInInspector] public float CTRL_expressions_jawOpenExtreme;
    /// <summary>
    /// Neck controls occupy indices 205 through 218.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_neckStretchL;
    [HideInInspector] public float CTRL_expressions_neckStretchR;
    [HideInInspector] public float CTRL_expressions_neckSwallowPh1;
    [HideInInspector] public float CTRL_expressions_neckSwallowPh2;
    [HideInInspector] public float CTRL_expressions_neckSwallowPh3;
    [HideInInspector] public float CTRL_expressions_neckSwallowPh4;
    [HideInInspector] public float CTRL_expressions_neckMastoidContractL;
    [HideInInspector] public float CTRL_expressions_neckMastoidContractR;
    [HideInInspector] public float CTRL_expressions_neckThroatDown;
    [HideInInspector] public float CTRL_expressions_neckThroatUp;
    [HideInInspector] public float CTRL_expressions_neckDigastricDown;
    [HideInInspector] public float CTRL_expressions_neckDigastricUp;
    [HideInInspector] public float CTRL_expressions_neckThroatExhale;
    [HideInInspector] public float CTRL_expressions_neckThroatInhale;
    /// <summary>
    /// Teeth controls, indices 219 to 230, come in U/D pairs for each direction.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_teethUpU;
    [HideInInspector] public float CTRL_expressions_teethUpD;
    [HideInInspector] public float CTRL_expressions_teethDownU;
    [HideInInspector] public float CTRL_expressions_teethDownD;
    [HideInInspector] public float CTRL_expressions_teethLeftU;
    [HideInInspector] public float CTRL_expressions_teethLeftD;
    [HideInInspector] public float CTRL_expressions_teethRightU;
    [HideInInspector] public float CTRL_expressions_teethRightD;
    [HideInInspector] public float CTRL_expressions_teethFwdU;
    [HideInInspector] public float CTRL_expressions_teethFwdD;
    [HideInInspector] public float CTRL_expressions_teethBackU;
    [HideInInspector] public float CTRL_expressions_teethBackD;
    /// <summary>
    /// Tongue controls start here at 231 and run to the final field at 250, which is ControlCount -
    /// 1.
    /// </summary>
    [HideInInspector] public float CTRL_expressions_tongueUp;
    [HideInInspector] public float CTRL_expressions_tongueDown;
    [HideInInspector] public float CTRL_expressions_tongueLeft;
    [HideInInspector] public float CTRL_expressions_tongueRight;
    [HideInInspector] public float CTRL_expressions_tongueOut;
    [HideInInspector] public float CTRL_expressions_tongueIn;
    [HideInInspector] public float CTRL_expressions_tongueBendUp;
    [HideInInspector] public float CTRL_expressions_tongueBendDown;
    [HideInInspector] public float CTRL_expressions_tongueTwistLeft;
    [HideInInspector] public float CTRL_expressions_tongueTwistRight;
    [HideInInspector] public float CTRL_expressions_tongueTipUp;
    [HideInInspector] public float CTRL_expressions_tongueTipDown;
    [HideInInspector] public float CTRL_expressions_tongueTipLeft;
    [HideInInspector] public float CTRL_expressions_tongueTipRight;
    [HideInInspector] public float CTRL_expressions_tongueWide;
    [HideInInspector] public float CTRL_expressions_tongueNarrow;
    [HideInInspector] public float CTRL_expressions_tonguePress;
    [HideInInspector] public float CTRL_expressions_tongueRoll;
    [HideInInspector] public float CTRL_expressions_tongueThick;
    [HideInInspector] public float CTRL_expressions_tongueThin;

    /// <summary>
    /// The MHFace on the same GameObject, fetched in Awake. RequireComponent makes Unity add one
    /// when this driver is added in the editor.
    /// </summary>
    MHFace _face;
    /// <summary>
    /// Scratch buffer of ControlCount values that WriteControls refills on every pose stage, so the
    /// per-frame copy allocates nothing.
    /// </summary>
    float[] _vals;
    /// <summary>
    /// For each control index, this holds the matching rig-control index on the face, or -1 when
    /// FindRaw found no match. It stays all zeros until ResolveIfNeeded fills it, which is why
    /// RunPoseStage reads it only after _resolved is true.
    /// </summary>
    int[] _fieldToRaw;
    /// <summary>
    /// Set once by ResolveIfNeeded and never cleared, so name resolution and the head-bone search
    /// run at most once per component instance.
    /// </summary>
    bool _resolved;

    // Writes the driver's current control values into dst (length ControlCount), in ControlRawNames order.
    internal void WriteControls(float[] dst) {
      // dst must be non-null and hold at least ControlCount elements. A shorter array throws
      // IndexOutOfRangeException partway through, after the earlier indices have already been
      // written; elements past ControlCount are left untouched.
      dst[0]    = CTRL_expressions_browDownL;
      dst[1]    = CTRL_expressions_browDownR;
      dst[2]    = CTRL_expressions_browLateralL;
      dst[3]    = CTRL_expressions_browLateralR;
      dst[4]    = CTRL_expressions_browRaiseInL;
      dst[5]    = CTRL_expressions_browRaiseInR;
      dst[6]    = CTRL_expressions_browRaiseOuterL;
      dst[7]    = CTRL_expressions_browRaiseOuterR;
      dst[8]    = CTRL_expressions_earUpL;
      dst[9]    = CTRL_expressions_earUpR;
      dst[10]   = CTRL_expressions_eyeBlinkL;
      dst[11]   = CTRL_expressions_eyeBlinkR;
      dst[12]   = CTRL_expressions_eyeLidPressL;
      dst[13]   = CTRL_expressions_eyeLidPressR;
      dst[14]   = CTRL_expressions_eyeWidenL;
      dst[15]   = CTRL_expressions_eyeWidenR;
      dst[16]   = CTRL_expressions_eyeSquintInnerL;
      dst[17]   = CTRL_expressions_eyeSquintInnerR;
      dst[18]   = CTRL_expressions_eyeCheekRaiseL;
      dst[19]   = CTRL_expressions_eyeCheekRaiseR;
      dst[20]   = CTRL_expressions_eyeFaceScrunchL;
      dst[21]   = CTRL_expressions_eyeFaceScrunchR;
      dst[22]   = CTRL_expressions_eyeUpperLidUpL;
      dst[23]   = CTRL_expressions_eyeUpperLidUpR;
      dst[24]   = CTRL_expressions_eyeRelaxL;
      dst[25]   = CTRL_expressions_eyeRelaxR;
      dst[26]   = CTRL_expressions_eyeLowerLidUpL;
      dst[27]   = CTRL_expressions_eyeLowerLidUpR;
      dst[28]   = CTRL_expressions_eyeLowerLidDownL;
      dst[29]   = CTRL_expressions_eyeLowerLidDownR;
      dst[30]   = CTRL_expressions_eyeLookUpL;
      dst[31]   = CTRL_expressions_eyeLookUpR;
      dst[32]   = CTRL_expressions_eyeLookDownL;
      dst[33]   = CTRL_expressions_eyeLookDownR;
      dst[34]   = CTRL_expressions_eyeLookLeftL;
      dst[35]   = CTRL_expressions_eyeLookLeftR;
      dst[36]   = CTRL_expressions_eyeLookRightL;
      dst[37]   = CTRL_expressions_eyeLookRightR;
      dst[38]   = CTRL_expressions_eyePupilWideL;
      dst[39]   = CTRL_expressions_eyePupilWideR;
      dst[40]   = CTRL_expressions_eyePupilNarrowL;
      dst[41]   = CTRL_expressions_eyePupilNarrowR;
      // Index 42 is the unpaired eye control, so every index from here on is odd-for-L in the
      // eyelash block rather than even as in the blocks above.
      dst[42]   = CTRL_expressions_eyeParallelLookDirection;
      dst[43]   = CTRL_expressions_eyelashesUpINL;
      dst[44]   = CTRL_expressions_eyelashesUpINR;
      dst[45]   = CTRL_expressions_eyelashesUpOUTL;
      dst[46]   = CTRL_expressions_eyelashesUpOUTR;
      dst[47]   = CTRL_expressions_eyelashesDownINL;
      dst[48]   = CTRL_expressions_eyelashesDownINR;
      dst[49]   = CTRL_expressions_eyelashesDownOUTL;
      dst[50]   = CTRL_expressions_eyelashesDownOUTR;
      dst[51]   = CTRL_expressions_noseWrinkleL;
      dst[52]   = CTRL_expressions_noseWrinkleR;
      dst[53]   = CTRL_expressions_noseWrinkleUpperL;
      dst[54]   = CTRL_expressions_noseWrinkleUpperR;
      dst[55]   = CTRL_expressions_noseNostrilDepressL;
      dst[56]   = CTRL_expressions_noseNostrilDepressR;
      dst[57]   = CTRL_expressions_noseNostrilDilateL;
      dst[58]   = CTRL_expressions_noseNostrilDilateR;
      dst[59]   = CTRL_expressions_noseNostrilCompressL;
      dst[60]   = CTRL_expressions_noseNostrilCompressR;
      dst[61]   = CTRL_expressions_noseNasolabialDeepenL;
      dst[62]   = CTRL_expressions_noseNasolabialDeepenR;
      dst[63]   = CTRL_expressions_mouthCheekSuckL;
      dst[64]   = CTRL_expressions_mouthCheekSuckR;
      dst[65]   = CTRL_expressions_mouthCheekBlowL;
      dst[66]   = CTRL_expressions_mouthCheekBlowR;
      dst[67]   = CTRL_expressions_mouthLipsBlowL;
      dst[68]   = CTRL_expressions_mouthLipsBlowR;
      dst[69]   = CTRL_expressions_mouthLeft;
      dst[70]   = CTRL_expressions_mouthRight;
      dst[71]   = CTRL_expressions_mouthUp;
      dst[72]   = CTRL_expressions_mouthDown;
      dst[73]   = CTRL_expressions_mouthUpperLipRaiseL;
      dst[74]   = CTRL_expressions_mouthUpperLipRaiseR;
      dst[75]   = CTRL_expressions_mouthLowerLipDepressL;
      dst[76]   = CTRL_expressions_mouthLowerLipDepressR;
      dst[77]   = CTRL_expressions_mouthCornerPullL;
      dst[78]   = CTRL_expressions_mouthCornerPullR;
      dst[79]   = CTRL_expressions_mouthStretchL;
      dst[80]   = CTRL_expressions_mouthStretchR;
      dst[81]   = CTRL_expressions_mouthStretchLipsCloseL;
      dst[82]   = CTRL_expressions_mouthStretchLipsCloseR;
      dst[83]   = CTRL_expressions_mouthDimpleL;
      dst[84]   = CTRL_expressions_mouthDimpleR;
      dst[85]   = CTRL_expressions_mouthCornerDepressL;
      dst[86]   = CTRL_expressions_mouthCornerDepressR;
      dst[87]   = CTRL_expressions_mouthPressUL;
      dst[88]   = CTRL_expressions_mouthPressUR;
      dst[89]   = CTRL_expressions_mouthPressDL;
      dst[90]   = CTRL_expressions_mouthPressDR;
      dst[91]   = CTRL_expressions_mouthLipsPurseUL;
      dst[92]   = CTRL_expressions_mouthLipsPurseUR;
      dst[93]   = CTRL_expressions_mouthLipsPurseDL;
      dst[94]   = CTRL_expressions_mouthLipsPurseDR;
      dst[95]   = CTRL_expressions_mouthLipsTowardsUL;
      dst[96]   = CTRL_expressions_mouthLipsTowardsUR;
      dst[97]   = CTRL_expressions_mouthLipsTowardsDL;
      dst[98]   = CTRL_expressions_mouthLipsTowardsDR;
      dst[99]   = CTRL_expressions_mouthFunnelUL;
      dst[100]  = CTRL_expressions_mouthFunnelUR;
      dst[101]  = CTRL_expressions_mouthFunnelDL;
      dst[102]  = CTRL_expressions_mouthFunnelDR;
      dst[103]  = CTRL_expressions_mouthLipsTogetherUL;
      dst[104]  = CTRL_expressions_mouthLipsTogetherUR;
      dst[105]  = CTRL_expressions_mouthLipsTogetherDL;
      dst[106]  = CTRL_expressions_mouthLipsTogetherDR;
      dst[107]  = CTRL_expressions_mouthUpperLipBiteL;
      dst[108]  = CTRL_expressions_mouthUpperLipBiteR;
      dst[109]  = CTRL_expressions_mouthLowerLipBiteL;
      dst[110]  = CTRL_expressions_mouthLowerLipBiteR;
      dst[111]  = CTRL_expressions_mouthLipsTightenUL;
      dst[112]  = CTRL_expressions_mouthLipsTightenUR;
      dst[113]  = CTRL_expressions_mouthLipsTightenDL;
      dst[114]  = CTRL_expressions_mouthLipsTightenDR;
      dst[115]  = CTRL_expressions_mouthLipsPressL;
      dst[116]  = CTRL_expressions_mouthLipsPressR;
      dst[117]  = CTRL_expressions_mouthSharpCornerPullL;
      dst[118]  = CTRL_expressions_mouthSharpCornerPullR;
      dst[119]  = CTRL_expressions_mouthStickyUC;
      dst[120]  = CTRL_expressions_mouthStickyUINL;
      dst[121]  = CTRL_expressions_mouthStickyUINR;
      dst[122]  = CTRL_expressions_mouthStickyUOUTL;
      dst[123]  = CTRL_expressions_mouthStickyUOUTR;
      dst[124]  = CTRL_expressions_mouthStickyDC;
      dst[125]  = CTRL_expressions_mouthStickyDINL;
      dst[126]  = CTRL_expressions_mouthStickyDINR;
      dst[127]  = CTRL_expressions_mouthStickyDOUTL;
      dst[128]  = CTRL_expressions_mouthStickyDOUTR;
      dst[129]  = CTRL_expressions_mouthLipsStickyLPh1;
      dst[130]  = CTRL_expressions_mouthLipsStickyLPh2;
      dst[131]  = CTRL_expressions_mouthLipsStickyLPh3;
      dst[132]  = CTRL_expressions_mouthLipsStickyRPh1;
      dst[133]  = CTRL_expressions_mouthLipsStickyRPh2;
      dst[134]  = CTRL_expressions_mouthLipsStickyRPh3;
      dst[135]  = CTRL_expressions_mouthLipsPushUL;
      dst[136]  = CTRL_expressions_mouthLipsPushUR;
      dst[137]  = CTRL_expressions_mouthLipsPushDL;
      dst[138]  = CTRL_expressions_mouthLipsPushDR;
      dst[139]  = CTRL_expressions_mouthLipsPullUL;
      dst[140]  = CTRL_expressions_mouthLipsPullUR;
      dst[141]  = CTRL_expressions_mouthLipsPullDL;
      dst[142]  = CTRL_expressions_mouthLipsPullDR;
      dst[143]  = CTRL_expressions_mouthLipsThinUL;
      dst[144]  = CTRL_expressions_mouthLipsThinUR;
      dst[145]  = CTRL_expressions_mouthLipsThinDL;
      dst[146]  = CTRL_expressions_mouthLipsThinDR;
      dst[147]  = CTRL_expressions_mouthLipsThickUL;
      dst[148]  = CTRL_expressions_mouthLipsThickUR;
      dst[149]  = CTRL_expressions_mouthLipsThickDL;
      dst[150]  = CTRL_expressions_mouthLipsThickDR;
      dst[151]  = CTRL_expressions_mouthLipsThinInwardUL;
      dst[152]  = CTRL_expressions_mouthLipsThinInwardUR;
      dst[153]  = CTRL_expressions_mouthLipsThinInwardDL;
      dst[154]  = CTRL_expressions_mouthLipsThinInwardDR;
      dst[155]  = CTRL_expressions_mouthLipsThickInwardUL;
      dst[156]  = CTRL_expressions_mouthLipsThickInwardUR;
      dst[157]  = CTRL_expressions_mouthLipsThickInwardDL;
      dst[158]  = CTRL_expressions_mouthLipsThickInwardDR;
      dst[159]  = CTRL_expressions_mouthCornerSharpenUL;
      dst[160]  = CTRL_expressions_mouthCornerSharpenUR;
      dst[161]  = CTRL_expressions_mouthCornerSharpenDL;
      dst[162]  = CTRL_expressions_mouthCornerSharpenDR;
      dst[163]  = CTRL_expressions_mouthCornerRounderUL;
      dst[164]  = CTRL_expressions_mouthCornerRounderUR;
      dst[165]  = CTRL_expressions_mouthCornerRounderDL;
      dst[166]  = CTRL_expressions_mouthCornerRounderDR;
      dst[167]  = CTRL_expressions_mouthUpperLipTowardsTeethL;
      dst[168]  = CTRL_expressions_mouthUpperLipTowardsTeethR;
      dst[169]  = CTRL_expressions_mouthLowerLipTowardsTeethL;
      dst[170]  = CTRL_expressions_mouthLowerLipTowardsTeethR;
      dst[171]  = CTRL_expressions_mouthUpperLipShiftLeft;
      dst[172]  = CTRL_expressions_mouthUpperLipShiftRight;
      dst[173]  = CTRL_expressions_mouthLowerLipShiftLeft;
      dst[174]  = CTRL_expressions_mouthLowerLipShiftRight;
      dst[175]  = CTRL_expressions_mouthUpperLipRollInL;
      dst[176]  = CTRL_expressions_mouthUpperLipRollInR;
      dst[177]  = CTRL_expressions_mouthUpperLipRollOutL;
      dst[178]  = CTRL_expressions_mouthUpperLipRollOutR;
      dst[179]  = CTRL_expressions_mouthLowerLipRollInL;
      dst[180]  = CTRL_expressions_mouthLowerLipRollInR;
      dst[181]  = CTRL_expressions_mouthLowerLipRollOutL;
      dst[182]  = CTRL_expressions_mouthLowerLipRollOutR;
      dst[183]  = CTRL_expressions_mouthCornerUpL;
      dst[184]  = CTRL_expressions_mouthCornerUpR;
      dst[185]  = CTRL_expressions_mouthCornerDownL;
      dst[186]  = CTRL_expressions_mouthCornerDownR;
      dst[187]  = CTRL_expressions_mouthCornerWideL;
      dst[188]  = CTRL_expressions_mouthCornerWideR;
      dst[189]  = CTRL_expressions_mouthCornerNarrowL;
      dst[190]  = CTRL_expressions_mouthCornerNarrowR;
      // Index 191. To add a control, insert its field, its raw name and its write at the same
      // position and shift every later index here; otherwise values land on the wrong rig
      // controls.
      dst[191]  = CTRL_expressions_jawOpen;
      dst[192]  = CTRL_expressions_jawLeft;
      dst[193]  = CTRL_expressions_jawRight;
      dst[194]  = CTRL_expressions_jawFwd;
      dst[195]  = CTRL_expressions_jawBack;
      dst[196]  = CTRL_expressions_jawClenchL;
      dst[197]  = CTRL_expressions_jawClenchR;
      dst[198]  = CTRL_expressions_jawChinRaiseDL;
      dst[199]  = CTRL_expressions_jawChinRaiseDR;
      dst[200]  = CTRL_expressions_jawChinRaiseUL;
      dst[201]  = CTRL_expressions_jawChinRaiseUR;
      dst[202]  = CTRL_expressions_jawChinCompressL;
      dst[203]  = CTRL_expressions_jawChinCompressR;
      dst[204]  = CTRL_expressions_jawOpenExtreme;
      dst[205]  = CTRL_expressions_neckStretchL;
      dst[206]  = CTRL_expressions_neckStretchR;
      dst[207]  = CTRL_expressions_neckSwallowPh1;
      dst[208]  = CTRL_expressions_neckSwallowPh2;
      dst[209]  = CTRL_expressions_neckSwallowPh3;
      dst[210]  = CTRL_expressions_neckSwallowPh4;
      dst[211]  = CTRL_expressions_neckMastoidContractL;
      dst[212]  = CTRL_expressions_neckMastoidContractR;
      dst[213]  = CTRL_expressions_neckThroatDown;
      dst[214]  = CTRL_expressions_neckThroatUp;
      dst[215]  = CTRL_expressions_neckDigastricDown;
      dst[216]  = CTRL_expressions_neckDigastricUp;
      dst[217]  = CTRL_expressions_neckThroatExhale;
      dst[218]  = CTRL_expressions_neckThroatInhale;
      dst[219]  = CTRL_expressions_teethUpU;
      dst[220]  = CTRL_expressions_teethUpD;
      dst[221]  = CTRL_expressions_teethDownU;
      dst[222]  = CTRL_expressions_teethDownD;
      dst[223]  = CTRL_expressions_teethLeftU;
      dst[224]  = CTRL_expressions_teethLeftD;
      dst[225]  = CTRL_expressions_teethRightU;
      dst[226]  = CTRL_expressions_teethRightD;
      dst[227]  = CTRL_expressions_teethFwdU;
      dst[228]  = CTRL_expressions_teethFwdD;
      dst[229]  = CTRL_expressions_teethBackU;
      dst[230]  = CTRL_expressions_teethBackD;
      dst[231]  = CTRL_expressions_tongueUp;
      dst[232]  = CTRL_expressions_tongueDown;
      dst[233]  = CTRL_expressions_tongueLeft;
      dst[234]  = CTRL_expressions_tongueRight;
      dst[235]  = CTRL_expressions_tongueOut;
      dst[236]  = CTRL_expressions_tongueIn;
      dst[237]  = CTRL_expressions_tongueBendUp;
      dst[238]  = CTRL_expressions_tongueBendDown;
      dst[239]  = CTRL_expressions_tongueTwistLeft;
      dst[240]  = CTRL_expressions_tongueTwistRight;
      dst[241]  = CTRL_expressions_tongueTipUp;
      dst[242]  = CTRL_expressions_tongueTipDown;
      dst[243]  = CTRL_expressions_tongueTipLeft;
      dst[244]  = CTRL_expressions_tongueTipRight;
      dst[245]  = CTRL_expressions_tongueWide;
      dst[246]  = CTRL_expressions_tongueNarrow;
      dst[247]  = CTRL_expressions_tonguePress;
      dst[248]  = CTRL_expressions_tongueRoll;
      dst[249]  = CTRL_expressions_tongueThick;
      // Last write, index 250 = ControlCount - 1. Nothing checks that the writes cover every
      // index, so any skipped slot keeps whatever dst held before.
      dst[250]  = CTRL_expressions_tongueThin;
    }

    /// <summary>
    /// Returns the same 150 as the DefaultExecutionOrder attribute on the class; the member is
    /// declared by the base MHPoseStageBehaviour, since it is overridden here.
    /// </summary>
    public override int PoseStageOrder { get { return 150; } }

    // The exported field names, in control order (the raw names with '.' replaced by '_').
    public static string[] FieldNames {
      // Built on first access and cached in the static _fieldNames, so every instance and every
      // caller gets the same array object. Writing into that array changes what HasField reports
      // from then on.
      get { return _fieldNames ?? (_fieldNames = BuildFieldNames()); }
    }

    // True iff the driver exposes a control field with this name (underscore form).
    public static bool HasField(string fieldName) {
      // Null or empty returns false without searching. Otherwise it runs a linear, case-sensitive
      // comparison over all ControlCount names: "CTRL_expressions_jawOpen" returns true, while
      // "CTRL_expressions.jawOpen" and "ctrl_expressions_jawopen" return false. Head channel names
      // such as "HeadYaw" are not in FieldNames, so they also return false.
      return !string.IsNullOrEmpty(fieldName) && System.Array.IndexOf(FieldNames, fieldName) >= 0;
    }


    /// <summary>
    /// Static cache behind FieldNames, null until the first read.
    /// </summary>
    static string[] _fieldNames;
    static string[] BuildFieldNames() {
      var names = new string[ControlCount];
      // Only dots are replaced, so "CTRL_expressions.jawOpen" becomes "CTRL_expressions_jawOpen",
      // the same text as the field's identifier.
      for (int i = 0; i < ControlCount; i++) names[i] = ControlRawNames[i].Replace('.', '_');
      return names;
    }

    /// <summary>
    /// Allocates both per-instance buffers before any pose stage runs; ResolveIfNeeded and
    /// RunPoseStage rely on them existing.
    /// </summary>
    void Awake() {
      // Cached once here rather than fetched each frame. If it is null, RunPoseStage returns at
      // once and nothing is driven.
      _face = GetComponent<MHFace>();
      _vals = new float[ControlCount];
      _fieldToRaw = new int[ControlCount];
    }

    // Resolves each control name to the face actor's rig-control index once the character is loaded, and finds
    // the head bone.
    void ResolveIfNeeded() {
      // Returns early while the face is missing or not yet initialized. RunPoseStage therefore
      // retries on every pose stage until the face reports IsInitialized, then resolves exactly
      // once.
      if (_resolved || _face == null || !_face.IsInitialized) return;
      // Performs ControlCount lookups, each trying an exact name match before a full normalized
      // scan of the face's rig controls; unmatched names store -1.
      for (int i = 0; i < ControlCount; i++) _fieldToRaw[i] = FindRaw(_face, ControlRawNames[i]);
      // headBoneName is a constant, so this test only matters if that constant is set to empty.
      if (!string.IsNullOrEmpty(headBoneName)) {
        // Searches every descendant Transform, including inactive ones because of the true
        // argument, and keeps the first one returned whose name equals "head" exactly; the
        // comparison is case-sensitive.
        foreach (var t in _face.GetComponentsInChildren<Transform>(true))
          if (t.name == headBoneName) { _headBone = t; break; }
      }
      // The rest pose is whatever local rotation and position the bone has at the moment of
      // resolution. Every later head offset is applied relative to these values, and switching a
      // toggle off restores them.
      if (_headBone != null) {
        _headBaseRot = _headBone.localRotation;
        _headBasePos = _headBone.localPosition;
        // Reserves the joint immediately when either toggle is on, before the first
        // ApplyHeadMotion writes to the bone.
        SyncHeadMotionOwnership();
      } else if (applyHeadRotation || applyHeadTranslation) {
        // Warns only when head motion was requested; with both toggles off, a missing bone is
        // silent. In either case _resolved is still set, so the search is not retried and head
        // motion stays inactive for this instance.
        Debug.LogWarning("[MHFaceClipDriver] head bone '" + headBoneName + "' not found in the skeleton — head motion will not apply.", this);
      }
      _resolved = true;
    }

    // Returns the values WriteControls() produces, reusing the given buffer when it has the right length.
    public float[] ReadPose(float[] reuse = null) {
      // A null buffer, or one of any other length, is replaced by a new array. A caller passing a
      // length-100 array gets a fresh 251-element one back and must use the return value rather
      // than its own reference.
      if (reuse == null || reuse.Length != ControlCount) reuse = new float[ControlCount];
      // The values are the raw field values, not clamped, and they are returned whether or not
      // names have been resolved.
      WriteControls(reuse);
      return reuse;
    }

    // Copies the control values (clamped to 0..1) onto the resolved rig controls, then applies head motion.
    protected override void RunPoseStage() {
      if (_face == null) return;
      // Resolution happens lazily here rather than in Awake, because the face's rig controls are
      // looked up only once it reports IsInitialized.
      ResolveIfNeeded();
      // Until resolution succeeds, nothing is written to the face and head motion is not applied.
      if (!_resolved) return;
      // Snapshots all fields into _vals first, so the loop below can walk them by index.
      WriteControls(_vals);
      for (int i = 0; i < ControlCount; i++) {
        int idx = _fieldToRaw[i];
        // Clamp01 bounds every value to 0..1, so a take value of 1.3 is written as 1 and -0.2 as
        // 0. Controls whose names were not found (-1) are skipped every frame without another
        // lookup.
        if (idx >= 0) _face.SetRawControl(idx, Mathf.Clamp01(_vals[i]));
      }
      // Runs before ApplyHeadMotion so that a toggle switched off since the last frame restores
      // the rest pose and releases the joint before any new offset could be written.
      SyncHeadMotionOwnership();
      ApplyHeadMotion();
    }

    /// <summary>
    /// Keeps the head bone's state and the face's joint reservation in line with applyHeadRotation
    /// and applyHeadTranslation. It costs little to call every frame, because it acts only when a
    /// toggle disagrees with what was last done.
    /// </summary>
    void SyncHeadMotionOwnership() {
      if (_headBone == null) return;
      // Restores the rest rotation once when rotation was applied earlier but is now switched off.
      // Clearing the flag stops this branch from overwriting the bone again on later frames.
      if (_headRotApplied && !applyHeadRotation) {
        _headBone.localRotation = _headBaseRot;
        _headRotApplied = false;
      }
      // Same pattern for position: the rest position is written back once, then the flag is
      // cleared.
      if (_headPosApplied && !applyHeadTranslation) {
        _headBone.localPosition = _headBasePos;
        _headPosApplied = false;
      }
      bool want = applyHeadRotation || applyHeadTranslation;
      // _headReserved records the last call made on the face, so ReserveJoint and ReleaseJoint are
      // each called only when the wanted state changes, not every frame.
      if (want == _headReserved) return;
      // The joint stays reserved while either toggle is on and is released only when both are off;
      // the name passed is always the constant "head".
      if (want) _face.ReserveJoint(headBoneName);
      else _face.ReleaseJoint(headBoneName);
      _headReserved = want;
    }

    /// <summary>
    /// Overwrites the bone's local rotation and position each frame from the head channels,
    /// relative to the rest pose captured at resolution, so offsets never accumulate across frames.
    /// </summary>
    void ApplyHeadMotion() {
      if (_headBone == null) return;
      // When rotation is off, this block is skipped and the bone keeps whatever rotation it
      // already has.
      if (applyHeadRotation) {
        // Yaw, then pitch, then roll (degrees), relative to the rest local rotation.
        Quaternion q = Quaternion.AngleAxis(HeadYaw * headRotationScale,  yawAxis)
                     * Quaternion.AngleAxis(HeadPitch * headRotationScale, pitchAxis)
                     * Quaternion.AngleAxis(HeadRoll * headRotationScale,  rollAxis);
        // Multiplying the base by q applies the offset in the bone's own rest frame. For example,
        // HeadYaw 30 with pitch and roll at 0 turns the bone 30 degrees about its local Z axis,
        // because headRotationScale is 1.
        _headBone.localRotation = _headBaseRot * q;
        // Marks the rotation as driven, so SyncHeadMotionOwnership knows to restore _headBaseRot
        // if rotation is later switched off.
        _headRotApplied = true;
      }
      if (applyHeadTranslation) {
        float x = headTranslationNegateX ? -HeadTranslationX : HeadTranslationX;
        // Example: take channels (5, 2, -1) give x = -5, and (-5, 2, -1) times 0.01 adds (-0.05,
        // 0.02, -0.01) to the rest position.
        _headBone.localPosition = _headBasePos + new Vector3(x, HeadTranslationY, HeadTranslationZ)
                                * headTranslationScale;
        // Marks the position as driven, so switching translation off later writes _headBasePos
        // back once.
        _headPosApplied = true;
      }
    }

    // Raw-control index for a mapping name: exact match first, else a normalized match (dots/underscores/spaces
    // dropped, case-insensitive) against the face actor's rig controls.
    static int FindRaw(MHFace face, string dnaName) {
      // IndexOfRawControl is tried first. The fallback returns the first face index whose
      // normalized name equals the normalized dnaName, so two rig controls that differ only in
      // separators or case resolve to the lower index. A result of -1 means no match, and
      // RunPoseStage skips that control.
      int idx = face.IndexOfRawControl(dnaName);
      if (idx >= 0) return idx;
      // Example: "CTRL_expressions.jawOpen" normalizes to "ctrlexpressionsjawopen", which also
      // matches rig controls named "CTRL_expressions_jawOpen" or "ctrl expressions jawopen".
      string key = Normalize(dnaName);
      int n = face.RawControlCount;
      // Each fallback normalizes every rig control name again, so a name found only this way costs
      // RawControlCount string builds; this happens once per name, during resolution.
      for (int i = 0; i < n; i++) if (Normalize(face.GetRawControlName(i)) == key) return i;
      return -1;
    }

    static string Normalize(string s) {
      // Null and empty input both become the empty string.
      if (string.IsNullOrEmpty(s)) return "";
      var sb = new StringBuilder(s.Length);
      foreach (char c in s) {
        // Only these three separators are dropped; hyphens and any other punctuation stay and must
        // match exactly.
        if (c == '.' || c == '_' || c == ' ') continue;
        // ToLowerInvariant keeps the comparison independent of the current culture.
        sb.Append(char.ToLowerInvariant(c));
      }
      return sb.ToString();
    }

    // ── Head motion ─────────────────────────────────────────────────────────────────────────────────────────
    // Head-motion channel mapping on the bone's local axes: Yaw -> local Z, Pitch -> local Y, Roll -> local X.
    static readonly Vector3 yawAxis   = Vector3.forward; // Z — head yaw  (left/right)
    /// <summary>
    /// These axes are static and shared by every instance, so all characters get the same
    /// channel-to-axis mapping.
    /// </summary>
    static readonly Vector3 pitchAxis = Vector3.up;      // Y — head pitch (up/down)
    static readonly Vector3 rollAxis  = Vector3.right;   // X — head roll  (tilt)

    // Head-motion channels in driver property-name form.
    public static readonly string[] HeadChannelNames = { "HeadYaw", "HeadPitch", "HeadRoll", "HeadTranslationX", "HeadTranslationY", "HeadTranslationZ" };
    /// <summary>
    /// The two toggles are the only head settings shown in the Inspector; the bone name, both
    /// scales and the X negation are compile-time constants.
    /// </summary>
    [Header("Head motion"), Space(10)]
    [Tooltip("Apply the take's HeadYaw/Pitch/Roll channels to the head bone.")]
    public bool applyHeadRotation = true;
    /// <summary>
    /// Off by default, so a newly added driver turns the head but leaves its position at rest.
    /// </summary>
    [Tooltip("Apply the take's HeadTranslationX/Y/Z channels to the head bone.")]
    public bool applyHeadTranslation = false;
    /// <summary>
    /// Degrees, multiplied by headRotationScale. Like the control fields they are written
    /// externally, and they are read only when applyHeadRotation is on.
    /// </summary>
    [HideInInspector] public float HeadYaw, HeadPitch, HeadRoll;
    /// <summary>
    /// Take units, scaled by headTranslationScale into local position offsets; read only when
    /// applyHeadTranslation is on.
    /// </summary>
    [HideInInspector] public float HeadTranslationX, HeadTranslationY, HeadTranslationZ;

    /// <summary>
    /// Also used as the joint name for ReserveJoint and ReleaseJoint, so the bone search and the
    /// reservation always refer to the same name.
    /// </summary>
    const string headBoneName      = "head";
    /// <summary>
    /// With a scale of 0.01, a take translation of 100 moves the bone 1 local unit, while rotation
    /// degrees pass through unscaled.
    /// </summary>
    const float headRotationScale = 1.0f, headTranslationScale = 0.01f;
    const bool  headTranslationNegateX = true;  // x_unity = -x_take * 0.01
    /// <summary>
    /// Null until resolution finds the bone; both head methods return early while it is null.
    /// </summary>
    Transform _headBone;
    /// <summary>
    /// Rest pose captured once in ResolveIfNeeded and written back by SyncHeadMotionOwnership when
    /// a toggle is switched off.
    /// </summary>
    Quaternion _headBaseRot; Vector3 _headBasePos;
    /// <summary>
    /// _headReserved mirrors whether this driver holds the face's reservation of the joint; the two
    /// applied flags mark that the bone currently holds a driven rotation or position.
    /// </summary>
    bool _headReserved, _headRotApplied, _headPosApplied;
  }
}
