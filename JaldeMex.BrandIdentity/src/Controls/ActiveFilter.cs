namespace JaldeMex.BrandIdentity.Controls
{
  public class ActiveFilter
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveFilter"/> class.
    /// </summary>
    /// <param name="filter">The filter.</param>
    public ActiveFilter(object filter)
    {
      this.Filter = filter;
    }

    /// <summary>
    /// Gets or sets the filter.
    /// </summary>
    /// <value>
    /// The filter.
    /// </value>
    public object Filter { get; set; }

    /// <summary>
    /// Gets the dynamic filter.
    /// </summary>
    /// <value>
    /// The dynamic filter.
    /// </value>
    public object DynamicFilter => this.Filter;
  }
}
