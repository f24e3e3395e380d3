/*
 * Lets a holder release an enumerator's resources when it is done with it.
 */
#region IReleasable 

internal interface IReleasable
{
	#region Methods
	
	#region Release 
	
    void Release();
	#endregion Release 
	
	#endregion Methods
}
#endregion IReleasable
