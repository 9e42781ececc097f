// Something that supplies suspension for a vehicle; VehicleSuspensionProvider holds one.
public interface IVehicleSuspensionProvider
{
}
