/*
 * Event data naming the city involved in a population repartition; the City property can be set
 * only by the constructor.
 */
using System;

public class PopulationRepartitionEventArgs : EventArgs
{
	public PopulationRepartitionEventArgs(City city)
	{
		this.City = city;
	}

	public City City { get; private set; }
}
