/*
 * Extends WorldPawnAttachment to copy the attachment onto matching sibling transforms. After the
 * base Start, it takes the parent of the transform this object now hangs from and turns the digits
 * of Root and OppositeRoot into wildcards. It then puts a clone under each child of that parent
 * whose name matches, skipping the one it already sits under. Clones are kept so that OnDestroy
 * can remove them before the base cleanup runs.
 */
using Cyrotor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class WorldPawnAttachmentEx : WorldPawnAttachment
{
    public string OppositeRoot = string.Empty;

    private GameObject[] clones;

    protected override IEnumerator Start()
    {
        // The base setup runs first because it may move this object onto Root, which decides whose
        // siblings are scanned.
        yield return this.StartCoroutine(base.Start());

        Transform owner = this.transform.parent;
        if (owner != null)
        {
            owner = owner.parent;
        }

        this.ApplyOnWildCar(this.Root, owner);
        this.ApplyOnWildCar(this.OppositeRoot, owner);
    }

    /// <summary>
    /// Destroys the clones, then calls the base OnDestroy so that Auxiliary sub-parts are
    /// cleaned up as well.
    /// </summary>
    protected override void OnDestroy()
    {
        if (this.clones != null)
        {
            for (int i = 0; i < this.clones.Length; i++)
            {
                GameObject.Destroy(this.clones[i]);
            }
            this.clones = null;
        }

        base.OnDestroy();
    }

    private void ApplyOnWildCar(string baseRoot, Transform transform)
    {
        if (string.IsNullOrEmpty(baseRoot) == true)
        {
            return;
        }

        if (transform == null)
        {
            return;
        }

        // replace the digits of baseRoot with wildcards
        char[] characters = baseRoot.ToCharArray();
        for (int i = characters.Length - 1; i >= 0; i--)
        {
            if (char.IsDigit(characters[i]))
            {
                characters[i] = '?';
            }
        }
        string root = new string(characters);

        List<GameObject> clones = new List<GameObject>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);

            // Example: with Root "Hand_1" the pattern is "Hand_?", so a sibling "Hand_2" gets a
            // clone while "Hand_1", the transform this object sits on, is skipped here.
            if (child.gameObject.name == this.transform.parent.name)
            {
                continue;
            }

            if (String.WildcardCompare(child.gameObject.name, root, true) == false)
            {
                continue;
            }

            GameObject clone = Instantiate(this.gameObject);

            if (clone != null)
            {
                // Destroy the duplicated pawn attachment script                    
                WorldPawnAttachment attachment = clone.GetComponentInChildren<WorldPawnAttachment>();
                // Instantiate copies this component too. Removing it at once keeps the copy from
                // running Start and spawning clones of its own.
                if (attachment != null)
                {
                    DestroyImmediate(attachment);
                }

                Vector3 scale = clone.transform.localScale;
                clone.transform.parent = child;
                clone.transform.localPosition = Vector3.zero;
                clone.transform.localRotation = Quaternion.identity;
                clone.transform.localScale = scale;

                clones.Add(clone);
            }
        }

        // The Root pass and the OppositeRoot pass both add to the same array, so OnDestroy removes
        // the clones from both.
        if (clones.Count != 0)
        {
            if (this.clones != null)
            {
                clones.AddRange(this.clones);
            }
            this.clones = clones.ToArray();
        }
    }
}
