/*
 * Mounts an attachment object on a pawn. Start snaps it onto a named transform found under its
 * original parent and moves named sub-parts onto named transforms of that parent. When the
 * parent's WorldPawnAnimatorConstraint.AttachmentClass matches a ClassController entry, Start also
 * swaps the parent Animator's controller and points the parent's MecanimEventEmitter at it;
 * base.Start runs last. OnDestroy removes the moved sub-parts, which sit under the parent and
 * would otherwise outlive this object.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class WorldPawnAttachment : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Source is searched under this attachment and Destination under the original parent; entries
    /// with either name empty are skipped.
    /// </summary>
    [Serializable]
    public class Auxiliary
    {
        public string Source;

        public string Destination;
    }

    [Serializable]
    public class ClassController
    {
        public string AttachmentClass;

        public RuntimeAnimatorController Controller;
    }

    public string Root;

    public Auxiliary[] Auxiliaries;

    public ClassController[] ClassControllers;

    /// <summary>
    /// Holds the parent from before Start reparented this object. OnDestroy searches under it, so
    /// it must keep pointing at the original parent after the move.
    /// </summary>
    protected Transform parent;

    protected override IEnumerator Start()
    {
        this.parent = this.transform.parent;
        if (false == string.IsNullOrEmpty(this.Root))
        {
            Transform root = GameObjectExtension.Search(this.transform.parent, this.Root);
            if (root != null)
            {
                // Assigning transform.parent keeps the world transform, which changes the local
                // values. Position and rotation are then zeroed so the object sits exactly on the
                // root, and the saved local scale is put back.
                Vector3 scale = this.transform.localScale;
                this.transform.parent = root;
                this.transform.localPosition = Vector3.zero;
                this.transform.localRotation = Quaternion.identity;
                this.transform.localScale = scale;
            }
        }

        if (this.Auxiliaries != null && this.Auxiliaries.Length > 0)
        {
            for (int index = 0; index < this.Auxiliaries.Length; ++index)
            {
                if (string.IsNullOrEmpty(this.Auxiliaries[index].Source) == true)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(this.Auxiliaries[index].Destination) == true)
                {
                    continue;
                }

                Transform sourceTransform = GameObjectExtension.Search(this.transform, this.Auxiliaries[index].Source);
                Transform destinationTransform = GameObjectExtension.Search(this.parent, this.Auxiliaries[index].Destination);
                if (sourceTransform != null && destinationTransform != null)
                {
                    // The moved sub-part gets this attachment's local scale, not its own.
                    Vector3 scale = this.transform.localScale;
                    sourceTransform.parent = destinationTransform;
                    sourceTransform.localPosition = Vector3.zero;
                    sourceTransform.localRotation = Quaternion.identity;
                    sourceTransform.localScale = scale;
                }
            }
        }

        if (this.ClassControllers != null && this.ClassControllers.Length > 0)
        {
            WorldPawnAnimatorConstraint constraint = this.parent.GetComponent<WorldPawnAnimatorConstraint>();
            if (constraint != null)
            {
                for (int index = 0; index < this.ClassControllers.Length; index++)
                {
                    if (string.IsNullOrEmpty(this.ClassControllers[index].AttachmentClass) == true)
                    {
                        continue;
                    }

                    if (this.ClassControllers[index].Controller == null)
                    {
                        continue;
                    }

                    // The first entry whose class matches wins, and the loop stops there even when
                    // the parent has no Animator.
                    if (this.ClassControllers[index].AttachmentClass == constraint.AttachmentClass)
                    {
                        Animator animator = this.parent.GetComponent<Animator>();
                        if (animator != null)
                        {
                            animator.runtimeAnimatorController = this.ClassControllers[index].Controller;

                            MecanimEventEmitter emitter = this.parent.GetComponent<MecanimEventEmitter>();
                            if (emitter != null)
                            {
                                emitter.AnimatorController = animator.runtimeAnimatorController;
                            }
                        }
                        break;
                    }
                }
            }
        }

        yield return this.StartCoroutine(base.Start());
    }

    protected virtual void OnDestroy()
    {
        if (this.parent != null && this.Auxiliaries != null && this.Auxiliaries.Length > 0)
        {
            for (int index = 0; index < this.Auxiliaries.Length; index++)
            {
                if (string.IsNullOrEmpty(this.Auxiliaries[index].Source) == true)
                {
                    continue;
                }

                // The sources now live under the parent, so they are searched for there rather
                // than under this object.
                Transform source = this.parent.Search(this.Auxiliaries[index].Source);
                if (source != null)
                {
                    DestroyObject(source.gameObject);
                }
            }
        }
    }
}
