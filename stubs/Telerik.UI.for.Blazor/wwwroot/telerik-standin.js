// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): tells each TelerikTooltip when the
// mouse enters or leaves an element that matches its TargetSelector.
const tooltips = new Map();
let listening = false;

function dataAttributes(element) {
    const data = {};
    for (const attribute of element.attributes) {
        if (attribute.name.startsWith('data-')) {
            data[attribute.name.substring(5)] = attribute.value;
        }
    }
    return data;
}

function onMouseOver(event) {
    for (const [bridge, entry] of tooltips) {
        let target = null;
        try {
            target = event.target.closest ? event.target.closest(entry.selector) : null;
        } catch {
            target = null;
        }
        if (target && target !== entry.target) {
            entry.target = target;
            const box = target.getBoundingClientRect();
            bridge.invokeMethodAsync('Show', dataAttributes(target), box.left, box.top, box.right, box.bottom);
        } else if (!target && entry.target) {
            entry.target = null;
            bridge.invokeMethodAsync('Hide');
        }
    }
}

export function tooltip(bridge, selector) {
    if (!listening) {
        document.addEventListener('mouseover', onMouseOver);
        listening = true;
    }
    tooltips.set(bridge, { selector, target: null });
}

export function untooltip(bridge) {
    tooltips.delete(bridge);
}
