/*
 * Mutable pair. In lists, second is often a selection flag, so two pairs are equal when their
 * first values are equal (Remove/Replace find an entry whatever its flag).
 */
namespace RenraVo.SimpleUi.Util {
    public class Pair<A, B> {
        public A first;
        public B second;

        public Pair(A first, B second) {
            this.first = first;
            this.second = second;
        }

        public void setSecond(B value) {
            second = value;
        }

        public override bool Equals(object obj) {
            var other = obj as Pair<A, B>;
            return other != null && Equals(first, other.first);
        }

        public override int GetHashCode() {
            return first == null ? 0 : first.GetHashCode();
        }
    }
}
