/// <summary>
/// Infiltration details an order carries: infiltrated city, action name, costs, anti-spy result and
/// parameter.
/// </summary>
public interface IOrderByInfiltration
{
  GameEntityGUID InfiltratedCityGUID { get; set; }

  string InfiltrationActionName { get; set; }

  ConstructionCost[] InfiltrationCosts { get; set; }

  DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

  float AntiSpyParameter { get; set; }
}
