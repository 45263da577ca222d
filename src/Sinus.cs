/// <summary>
/// Type of BoardRenderer's sine field, which nothing reads.
/// </summary>
public class Sinus {
}
