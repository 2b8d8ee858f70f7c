/*
 * Delegate that hands a single CASErrorCode to each subscribed handler.
 */
namespace Sims3.UI.CAS
{
	public delegate void CASErrorDelegate( CASErrorCode errorCode );
}
