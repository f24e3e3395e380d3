/// <summary>
/// Steps through values, returning each one as an untyped object, with Reset to restart.
/// </summary>
internal interface IStepEnumerator
{
	#region Methods
	
	#region MoveNext 
	
	bool MoveNext();
	
	#endregion MoveNext 
	
	#region Current 
	
    object Current();

	#endregion Current 
	
	#region Reset 
	
	void Reset();
	#endregion Reset 
	
	#endregion Methods
}
