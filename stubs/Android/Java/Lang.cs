// Stand-in for Java.Lang (Mono.Android): the base of every Java-side object, and java.lang.String as a
// char sequence.
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }
}
