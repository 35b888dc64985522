/*
 * AI player for a lesser empire. On initialization it applies personalities to its single empire,
 * then creates, initializes and registers one AIEntity_LesserEmpire for it. Its XML carries the
 * empire index ahead of the base content.
 */
using System;
using Cyrotor;
using Cyrotor.AI;
using Cyrotor.AI.Fragments;
using Cyrotor.Extensions;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using System.Collections;

public class AIPlayer_LesserEmpire : AIPlayer
{
    public AIPlayer_LesserEmpire(LesserEmpire lesserEmpire)
    {
        this.LesserEmpire = lesserEmpire;
    }

    public LesserEmpire LesserEmpire { get; set; }
    public PlayerController PlayerController
    {
        get
        {
            Diagnostics.Assert(this.LesserEmpire != null, "Invalid null empire.");
            // Requires LesserEmpire to be set; returns that empire's AI player controller.
            return this.LesserEmpire.PlayerControllers.AI;
        }
    }

    public override string ToString()
    {
        Diagnostics.Assert(this.LesserEmpire != null);
        return string.Format("AIPlayer: Lesser Empire {0}", this.LesserEmpire.Index);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Written before base.WriteXml so the attribute comes ahead of any child content.
        writer.WriteAttributeString<int>("EmpireIndex", this.LesserEmpire.Index);
        base.WriteXml(writer);
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        IGameService gameService = Services.GetService<IGameService>();
        ApplyPersonalities(gameService.Game as Game, new Empire[] { this.LesserEmpire });

        // AIEntity creation
        AIEntity_LesserEmpire lesserEmpireEntity = new AIEntity_LesserEmpire(this.LesserEmpire) { AIPlayer = this, Empire = this.LesserEmpire };
        Diagnostics.Log("[Lesser Empire] Creating Empire Entity {0}", lesserEmpireEntity.Empire.Name);
        // The entity is added to AIEntities only after its Initialize coroutine has finished.
        yield return lesserEmpireEntity.Initialize();
        this.AIEntities.Add(lesserEmpireEntity);
    }

    protected override void OnRelease()
    {
        if (this.LesserEmpire != null)
        {
            // The empire reference is dropped before the base release runs, so ToString and
            // PlayerController assert if called afterwards.
            this.LesserEmpire = null;
        }

        base.OnRelease();
    }

    protected override void OnRun()
    {
        base.OnRun();
    }
}
