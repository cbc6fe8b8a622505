namespace SqlCodeGuard.Core.MessageProvider
{
    /// <summary>
    /// The texts of one issue code of the catalogue.
    /// </summary>
    public class IssueDescription
    {
        public readonly string Code;
        public readonly string Title;
        public readonly string Description;
        public readonly string Category;

        public IssueDescription(string code, string title, string description, string category)
        {
            Code = code;
            Title = title;
            Description = description;
            Category = category;
        }
    }
}
