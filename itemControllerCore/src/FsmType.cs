/*
 * Names FSM type codes: None is zero, others fixed hex identifiers.
 */
namespace item.ControllerCore
{
	public enum FsmType
	{
		None = 0x0,
		STO = 0x00004810,
		MOV = 0x00004830,
		FBA = 0x000048FF
	}
}
