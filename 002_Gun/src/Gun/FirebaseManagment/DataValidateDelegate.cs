namespace Gun.FirebaseManagment
{
    /// <summary>
    /// Asks for fresh data of the cached entry with the id; the answer comes back through the
    /// entry's Validate.
    /// </summary>
    public delegate void DataValidateDelegate(string id);
}
