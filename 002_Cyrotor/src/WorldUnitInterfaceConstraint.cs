/*
 * Shows a selection marker and a hover marker for a unit. Awake instantiates both from prefabs,
 * hidden, and removes this component if either instantiation fails. Start parents the markers
 * under the unit, takes the anchor height and the label displacement from the first pawn interface
 * constraint found, and places the markers at SelectorYOffset. Cursor target changes switch the
 * markers on and off, LateUpdate keeps them over WorldPawnBarycenterDummy when it is set, and
 * OnDestroy destroys both.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldUnitInterfaceConstraint : Cyrotor.Unity.Framework.Behaviour
{
    public GameObject UnitSelectorPrefab;
    public GameObject UnitOverPrefab;
    public float SelectorYOffset = 0.1f;

    public Empire Empire { get; set; }
    public Vector3 AnchorPosition { get; set; }
    public float MaximumArmyLabelHeightDisplacement { get; set; }
    public Transform WorldPawnBarycenterDummy { get; set; }

    public void OnCusorTargetStateChange(CursorTarget cursorTarget)
    {
        this.RefreshSelector(cursorTarget);
    }

    protected override void Awake()
    {
        base.Awake();

        this.unitSelector = GameObject.Instantiate(this.UnitSelectorPrefab);
        if (this.unitSelector == null)
        {
            // This removes only this component, not its game object. Destruction happens at the
            // end of the frame, and OnDestroy then disposes of any marker already made.
            GameObject.Destroy(this);
            return;
        }

        this.unitOver = GameObject.Instantiate(this.UnitOverPrefab);
        if (this.unitOver == null)
        {
            GameObject.Destroy(this);
            return;
        }

        this.unitSelector.SetActive(false);
        this.unitOver.SetActive(false);
    }

    protected virtual void OnDestroy()
    {
        if (this.unitSelector != null)
        {
            GameObject.Destroy(this.unitSelector);
            this.unitSelector = null;
        }

        if (this.unitOver != null)
        {
            GameObject.Destroy(this.unitOver);
            this.unitOver = null;
        }
    }

    protected override System.Collections.IEnumerator Start()
    {
        // Parenting makes the markers follow the unit and be carried along when it moves.
        this.unitSelector.transform.parent = this.transform;
        this.unitOver.transform.parent = this.transform;

        WorldPawnInterfaceConstraint pawnInterfaceConstraint = this.GetComponentInChildren<WorldPawnInterfaceConstraint>();
        if (pawnInterfaceConstraint != null)
        {
            this.AnchorPosition = new Vector3(0, pawnInterfaceConstraint.SelectorFXHeight, 0);
            this.MaximumArmyLabelHeightDisplacement = pawnInterfaceConstraint.ArmyLabelHeightDisplacement;
        }

        // The result is (0, SelectorYOffset, 0); with the default that is (0, 0.1, 0).
        this.localPosition.Set(0f, 0f, 0f);
        this.localPosition.y = this.SelectorYOffset;

        this.unitSelector.transform.localPosition = this.localPosition;
        this.unitOver.transform.localPosition = this.localPosition;
        yield break;
    }

    private void RefreshSelector(CursorTarget cursorTarget)
    {
        this.unitSelector.gameObject.SetActive(cursorTarget.Selected);
        // The hover marker shows only when the unit is not selected, so at most one marker is
        // visible at a time.
        this.unitOver.gameObject.SetActive(cursorTarget.Highlighted && !cursorTarget.Selected);
    }

    private void LateUpdate()
    {
        if (this.WorldPawnBarycenterDummy != null)
        {
            // This sets a world position, so the offset is added as is, without the unit's
            // rotation or scale.
            this.unitSelector.transform.position = this.WorldPawnBarycenterDummy.transform.position + this.localPosition;
            this.unitOver.transform.position = this.WorldPawnBarycenterDummy.transform.position + this.localPosition;
        }
    }

    private GameObject unitSelector;
    private GameObject unitOver;
    private Vector3 localPosition;
}
