/// <summary>
/// Plain holder for one error entry: its code, steps, description, system response and GnumberList,
/// all set once through the constructor.
/// </summary>
public class  ErrorClass
{
    public string Code;
    public string Steps;
    public string Description;
    public string SystemResponse;
    public GnumberList Gnumbers;

    public ErrorClass(string code, string steps, string description, string systemResponse, GnumberList gnumbers)
    {
        Code = code;
        Steps = steps;
        Description = description;
        SystemResponse = systemResponse;
        Gnumbers = gnumbers;
    }
}
