/// <summary>
/// Holds one license record as private fields, each reached through a Get/Set or Is/Set method pair
/// with no validation or extra logic. IdManager reads the code id, the status and the three flags
/// to classify an entry, while the other text fields are only stored. A new entry keeps default
/// values (null strings, status 0, flags false), so IdManager would place it among the untrusted
/// ids, since 0 is not 7.
/// </summary>
internal sealed class LicenseEntry
{
    private string _productName;
    private string _productVersion;
    private string _userName;
    private string _companyName;
    private string _codeId;
    private string _activationKey;
    private string _description;
    private string _notes;
    /// <summary>
    /// SetStatus accepts any int without a range check. IdManager treats only the value 7 as
    /// trusted.
    /// </summary>
    private int _status;
    /// <summary>
    /// The three flags are not exclusive. When several are true, IdManager checks disabled first,
    /// then short code, then trial.
    /// </summary>
    private bool _disabled;
    private bool _shortCode;
    private bool _trial;
    public LicenseEntry()
    {
    }
    public string GetProductName()
    {
        return this._productName;
    }
    public void SetProductName(string _value)
    {
        this._productName = _value;
    }
    public string GetProductVersion()
    {
        return this._productVersion;
    }
    public void SetProductVersion(string _value)
    {
        this._productVersion = _value;
    }
    public string GetUserName()
    {
        return this._userName;
    }
    public void SetUserName(string _value)
    {
        this._userName = _value;
    }
    public string GetCompanyName()
    {
        return this._companyName;
    }
    public void SetCompanyName(string _value)
    {
        this._companyName = _value;
    }
    /// <summary>
    /// Returns null until SetCodeId is called. IdManager adds this value unchanged to the disabled,
    /// short-code, trial and full lists.
    /// </summary>
    public string GetCodeId()
    {
        return this._codeId;
    }
    public void SetCodeId(string _value)
    {
        this._codeId = _value;
    }
    public string GetActivationKey()
    {
        return this._activationKey;
    }
    public void SetActivationKey(string _value)
    {
        this._activationKey = _value;
    }
    public string GetDescription()
    {
        return this._description;
    }
    public void SetDescription(string _value)
    {
        this._description = _value;
    }
    public string GetNotes()
    {
        return this._notes;
    }
    public void SetNotes(string _value)
    {
        this._notes = _value;
    }
    public int GetStatus()
    {
        return this._status;
    }
    public void SetStatus(int _value)
    {
        this._status = _value;
    }
    public bool IsDisabled()
    {
        return this._disabled;
    }
    public void SetDisabled(bool _value)
    {
        this._disabled = _value;
    }
    public bool IsShortCode()
    {
        return this._shortCode;
    }
    public void SetShortCode(bool _value)
    {
        this._shortCode = _value;
    }
    public bool IsTrial()
    {
        return this._trial;
    }
    public void SetTrial(bool _value)
    {
        this._trial = _value;
    }
} /* LicenseEntry */
