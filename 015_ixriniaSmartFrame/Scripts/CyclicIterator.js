/* Walks a list forwards or backwards from a position and wraps around at either end. */
(function (window) {
    function CyclicIterator(items, index) {
        this.items = items || [];
        this.index = typeof index === 'number' ? index : -1;
    }
    CyclicIterator.prototype.next = function () {
        if (!this.items.length) { return undefined; }
        this.index = (this.index + 1) % this.items.length;
        return this.items[this.index];
    };
    CyclicIterator.prototype.previous = function () {
        if (!this.items.length) { return undefined; }
        this.index = (this.index - 1 + this.items.length) % this.items.length;
        return this.items[this.index];
    };
    window.CyclicIterator = CyclicIterator;
})(window);
