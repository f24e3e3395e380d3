/*
 * Yields an IStepEnumerator for stepwise iteration over a source.
 */
#region IEnumerableSource 

internal interface IEnumerableSource
{
	#region Methods
	
	#region GetStepEnumerator 
	
	IStepEnumerator GetStepEnumerator();
	
	#endregion GetStepEnumerator 
	
	#endregion Methods
}


#endregion IEnumerableSource 
