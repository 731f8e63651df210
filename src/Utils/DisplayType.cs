/// <summary>
/// Numbers eight display categories explicitly from 0 to 7, so stored integers stay stable.
/// </summary>
public enum DisplayType
{
	FlatsStatus = 0, 
	Surroundings = 1,
	Plants = 2,
	People = 3,
	Cars = 4,
	UndergroundGarage = 5,
	ParkingPlacesStatus = 6,
	InfoPoints = 7
}
