/*
 * Base per-entity AI data: it holds the entity given to Initialize until Release and offers empty
 * Load and RunAIThread hooks for subclasses. Its XML methods read only the start element and write
 * only the Guid attribute. A nested record collects recruitment scoring factors and combines them
 * into one score.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System;

public class AIData_GameEntity
{
    #region Fields

    public AIData_GameEntity.RecruitmentData TempRecruitementUnitData = new AIData_GameEntity.RecruitmentData();

    #endregion Fields

    #region Constructors

    public AIData_GameEntity()
    {
    }

    #endregion Constructors

    #region Properties

    public IGameEntity GameEntity { get; private set; }

    #endregion Properties

    #region Instance Methods

    public virtual void Initialize(IGameEntity gameEntity)
    {
        this.GameEntity = gameEntity;
    }

    public virtual void Load()
    {
    }

    /// <summary>
    /// Reads only the start element, leaving content and end tag to subclasses and the caller.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
    }

    public virtual void Release()
    {
        this.GameEntity = null;
    }

    public virtual void RunAIThread()
    {
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        // Dereferences GameEntity, so it must not run after Release.
        writer.WriteAttributeString<ulong>("Guid", (ulong)this.GameEntity.GUID);
    }

    #endregion Instance Methods

    public class RecruitmentData
    {
        public WorldPosition CurrentPosition;
        public float DistanceRatio;
        public float FinalScore;
        public bool IsTransferable;
        public float MilitaryPower;
        public float MilitaryPowerPercentage;
        public float ModelScore;
        public float PriorityDifference;
        public int UnitsNumber;
        public float UnitsNumberPercentage;
        public RecruitmentData()
        {
        }

        /// <summary>
        /// The score is the product of five factors, so any zero factor gives 0; e.g. 0.5 * 2 * 0.5
        /// * 1 * 0.8 = 0.4.
        /// </summary>
        public float CalculateFinalScore()
        {
            if (this.ModelScore >= 0f)
            {
                this.FinalScore = this.ModelScore * this.PriorityDifference * this.MilitaryPowerPercentage * this.UnitsNumberPercentage * this.DistanceRatio;
            }
            else
            {
                // A negative ModelScore marks the candidate as unusable.
                this.FinalScore = -1f;
            }

            return this.FinalScore;
        }

        public string GetScoreString()
        {
            // Six right-aligned columns, 11 wide with 8 decimals, listing the final score then its
            // factors in product order.
            return string.Format("{0,11:F8} | {1,11:F8} | {2,11:F8} | {3,11:F8} | {4,11:F8} | {5,11:F8}", this.FinalScore, this.ModelScore, this.PriorityDifference, this.MilitaryPowerPercentage, this.UnitsNumberPercentage, this.DistanceRatio);
        }

        public void Reset()
        {
            // With ModelScore at -1, CalculateFinalScore returns -1 until a model score is set.
            this.FinalScore = -1f;
            this.ModelScore = -1f;
            this.PriorityDifference = 0f;
            this.MilitaryPower = 0f;
            this.MilitaryPowerPercentage = 0f;
            this.UnitsNumber = 0;
            this.UnitsNumberPercentage = 0f;
            this.DistanceRatio = 0f;
            this.CurrentPosition = WorldPosition.Invalid;
            this.IsTransferable = true;
        }
    }
}
