/*
 * Completes the tutorial once a grabbed piece has been held at a target pose for the input
 * manager's attach time. Enabling records m_objPos's local position and z rotation as the target.
 * A coroutine then adds real time each frame the piece passes the position check shared with
 * OnPieceReleasedTutorial. When the time is reached, the piece is forced to stick.
 */
using JALVANEX.Global;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnPieceHeldTutorial : TutorialBasic, ICheckPiecePosition
{
	public GameObject m_objPos;
    public OnPieceReleasedTutorial.RotationAllowance m_rotationAllowance;

    Vector3 m_localPos;
    float m_rotation;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The target is read once per enable, so m_objPos must be assigned before then.
        m_localPos = m_objPos.transform.localPosition;
        m_rotation = m_objPos.transform.localRotation.eulerAngles.z;
        StartCoroutine(WaitBlock());
    }

    IEnumerator WaitBlock()
    {
        while(!MonoSingleton<BlockManager>.Exists())
        {
            yield return null;
        }

        float time = 0;
        BlockPiece p = null;
        while(time < AutoCreatedSingleton<InputManager>.Instance.m_CheckForAttachTime)
        {
            yield return null;
            // Letting go of the piece resets the timer and waits until something is grabbed again.
            while((p = MonoSingleton<BlockManager>.Instance.GrabbedPiece) == null)
            {
                time = 0;
                yield return null;
            }
            if(CheckPiecePosition(p))
            {
                time += JALVANEXTime.RealDeltaTime;
            }
            else
            {
                // Leaving the target pose also resets the count, so the hold must be unbroken.
                time = 0;
            }
        }
        if (p != null)
        {
            p.HackForceStick();
        }
        CompleteTutorial();
    }

    public bool CheckPiecePosition(BlockPiece p)
    {
        return OnPieceReleasedTutorial.CheckPiecePosition(p, m_localPos, m_rotationAllowance, m_rotation);
    }
}
