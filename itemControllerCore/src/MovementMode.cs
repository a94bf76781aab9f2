namespace item.ControllerCore
{
	/// <summary>
	/// Possible movement modes and commands for iMS-iR controller.
	/// </summary>
	public enum MovementMode
	{
		/// <summary>
		/// -1 is an emergency stop and sits below the normal commands from 0 to 18.
		/// </summary>
		NotAus = -1,
		/// <summary>
		/// Normal and standard procedure. Complies with EN 60204 (DIN VDE 0113) Stopp Kategorie 1
		/// </summary>
		NormalStop = 0,
		/// <summary>
		/// Würgt den Antrieb um die Motorparameter zu messen
		/// </summary>
		CalibrateMotor = 1,
		/// <summary>
		/// Fährt Antrieb von Hardwarelimit zu Hardwarelimit um die Länge des Antriebs zu messen.
		/// </summary>
		CalibrateExtents = 2,
		/// <summary>
		/// Fährt den Antrieb mit Geschwindigkeitsregelung zurück.
		/// </summary>
		MoveBackwards = 3,
		/// <summary>
		/// Berechnet Position um nach Hause zu fahren (erweitertem Controller)
		/// </summary>
		MoveForward = 4,
		/// <summary>
		/// Torque, RPM and jog pairs give the backward direction first on the odd number.
		/// </summary>
		MoveTorqueBackwards = 5,
		MoveTorqueForward = 6,
		MoveRPMBackwards = 7,
		MoveRPMForward = 8,
		MoveToWaypoint = 9,
		StartReversingProcess = 10,
		/// <summary>
		/// Starts the referencing process. Only the referencing position will be accepted. If ForceMode is set (default set to true) other limities are overruled.
		/// </summary>
		StartReferencingProcess = 11,
		/// <summary>
		/// No documented behaviour.
		/// </summary>
		NotDocumented = 12,
		/// <summary>
		/// Calibration commands that drive the motor or encoder.
		/// </summary>
		CalibrateMotorVoltage = 13,
		CalibrateAngleEncoder = 14,
		JogBackwards = 15,
		JogForward = 16,
		/// <summary>
		/// Referencing without moving the drive.
		/// </summary>
		NoDriveReferencing = 17,
		MoveToPosition = 18
	}
}
