/*
 * Emits footstep particles from a fixed pool of prefab instances built in Awake. Each footstep
 * event picks the right or left foot bone by name, moves the next pooled emitter there, emits one
 * particle, and advances the pool index in a cycle. Each emitter is either attached to the foot
 * bone or parented to the world patch under the foot. OnDisable destroys the pool and sets it to
 * null.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class Alteration_FootStep : Alteration
{
    public GameObject FxPrefab;
    /// <summary>
    /// Pool size. With 3, successive steps use instances 0, 1, 2, 0 and so on, so each instance is
    /// reused every third step.
    /// </summary>
    public int EmiterCount;
    public string RightFootBoneName;
    public string LeftFootBoneName;

    public bool BindToBone;
    protected GameObject[] instantiatedFxPrefabs;
    protected ParticleSystem[] particuleSystems;
    protected int currentEmiterIndex;

    protected readonly StaticString Right = new StaticString("right");
    private readonly StaticString name = new StaticString("Alteration_FootStep");

    public override StaticString Name { get { return this.name; } }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Name)
        {
            if (parameters.Length >= 1)
            {
                // The foot parameter is cast without a type check; any value other than "right"
                // selects the left foot bone.
                StaticString curentFoot = (StaticString)parameters[0];
                string searchedBoneName = string.Empty;
                if (curentFoot == this.Right)
                {
                    searchedBoneName = this.RightFootBoneName;
                }
                else
                {
                    searchedBoneName = this.LeftFootBoneName;
                }

                Transform footTransform = gameObject.transform.Search(searchedBoneName);
                // Nothing is emitted when the bone is not found, when there was no prefab to build
                // the pool, or after OnDisable has set the pool to null.
                if (footTransform != null && this.instantiatedFxPrefabs != null && this.particuleSystems != null &&
                    this.currentEmiterIndex < this.EmiterCount)
                {
                    GameObject fx = instantiatedFxPrefabs[this.currentEmiterIndex];
                    ParticleSystem particle = particuleSystems[this.currentEmiterIndex];
                    if (particle != null)
                    {
                        fx.transform.position = footTransform.position;
                        particle.Emit(1);

                        if (this.BindToBone)
                        {
                            fx.transform.parent = footTransform;
                        }
                        else
                        {
                            // Parenting to the world patch happens only on objects with a
                            // WorldPawn; otherwise the emitter keeps its earlier parent.
                            var worldPawn = base.GetComponent<WorldPawn>();
                            if (worldPawn != null)
                            {
                                WorldPatch fxParent = this.positionService.GetWorldPatch(this.positionService.GetWorldPosition(footTransform.position));
                                if (fxParent != null)
                                {
                                    fx.transform.parent = fxParent.RootedTransform;
                                }
                            }
                        }
                        // The index wraps to 0 after the last instance.
                        this.currentEmiterIndex = (this.currentEmiterIndex + 1) % this.EmiterCount;
                    }
                }
            }
        }

        return Alteration.Response.Pass;
    }

    public override void OnDisable()
    {
        if (this.instantiatedFxPrefabs != null)
        {
            for (int i = 0; i < instantiatedFxPrefabs.Length; i++)
            {
                if (instantiatedFxPrefabs[i] != null)
                {
                    GameObject.Destroy(this.instantiatedFxPrefabs[i]);
                }
            }
        }
        this.instantiatedFxPrefabs = null;
    }

    protected override void Awake()
    {
        base.Awake();
        if (this.FxPrefab != null)
        {
            if (this.instantiatedFxPrefabs == null)
            {
                this.instantiatedFxPrefabs = new GameObject[this.EmiterCount];
                this.particuleSystems = new ParticleSystem[this.EmiterCount];

                for (int i = 0; i < this.EmiterCount; i++)
                {
                    this.instantiatedFxPrefabs[i] = GameObject.Instantiate(this.FxPrefab);
                    this.particuleSystems[i] = this.instantiatedFxPrefabs[i].GetComponentInChildren<ParticleSystem>();
                    // Instances are gathered under the fx manager parent when one exists;
                    // otherwise they stay at the scene root.
                    if (this.fxManagerParent != null)
                    {
                        this.instantiatedFxPrefabs[i].transform.parent = fxManagerParent.transform;
                    }
                }

                this.currentEmiterIndex = 0;
            }
        }
    }
}
