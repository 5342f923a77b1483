// Posts JSON to the program's actions and renders what comes back: a list as a table,
// a record as a form, a tree as nested lists.

async function post(url, body) {
    const res = await fetch(url, { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(body || {}) });
    const r = await res.json();
    if (r.Success === false) msg(r.ErrorString);
    return r;
}

function msg(text, ok) {
    const el = document.getElementById('msg');
    el.textContent = text || '';
    el.className = ok ? 'ok' : '';
}

function $(id) { return document.getElementById(id); }

function esc(v) { return v == null ? '' : String(v).replace(/[&<>"]/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' })[c]); }

// A table of rows; cols is [[key, title], ...]; links(row) returns extra HTML for the last cell.
function table(el, rows, cols, links) {
    let h = '<table><tr>' + cols.map(c => '<th>' + esc(c[1]) + '</th>').join('') + (links ? '<th></th>' : '') + '</tr>';
    for (const row of rows || []) {
        h += '<tr>' + cols.map(c => '<td>' + esc(row[c[0]]) + '</td>').join('') + (links ? '<td>' + links(row) + '</td>' : '') + '</tr>';
    }
    el.innerHTML = h + '</table>';
}

// A paged list from a Result<T>: body gets PAGEINDEX and KEYWORD.
async function list(el, url, body, cols, links) {
    let page = 1;
    const pager = document.createElement('div');
    const grid = document.createElement('div');
    pager.innerHTML = '<input placeholder="关键字"> <button>查询</button> <button>上一页</button> <span></span> <button>下一页</button>';
    el.append(pager, grid);
    const [kw, find, prev, info, next] = pager.children;
    async function load() {
        const r = await post(url, Object.assign({}, body, { PAGEINDEX: String(page), KEYWORD: kw.value }));
        table(grid, r.Data, cols, links);
        const pages = Math.max(1, Math.ceil((r.Total || 0) / (r.PageSize || 1)));
        info.textContent = page + ' / ' + pages + ' (' + (r.Total || 0) + ')';
        prev.disabled = page <= 1;
        next.disabled = page >= pages;
    }
    find.onclick = () => { page = 1; load(); };
    prev.onclick = () => { page--; load(); };
    next.onclick = () => { page++; load(); };
    el.reload = load;
    await load();
}

// Nested lists from nodes {Id, PID, Name}; link(node) returns the HTML after a node's name.
function tree(el, nodes, link) {
    const ids = new Set(nodes.map(n => n.Id));
    function level(pid) {
        const kids = nodes.filter(n => (ids.has(n.PID) ? n.PID : null) === pid && n.Id !== pid);
        return kids.length ? '<ul>' + kids.map(n => '<li>' + esc(n.Name) + ' ' + (link ? link(n) : '') + level(n.Id) + '</li>').join('') + '</ul>' : '';
    }
    el.innerHTML = level(null);
}

// The values of a form's named inputs as an object of strings.
function values(form) {
    const o = {};
    for (const e of form.elements) {
        if (!e.name) continue;
        if (e.type === 'checkbox') o[e.name] = [...form.querySelectorAll('[name="' + e.name + '"]:checked')].map(x => x.value).join(',');
        else if (e.type !== 'radio' || e.checked) o[e.name] = e.value;
    }
    return o;
}

// Puts a record's values into a form's inputs by name.
function fill(form, record) {
    for (const e of form.elements) {
        if (!e.name || !(e.name in record)) continue;
        const v = record[e.name] == null ? '' : String(record[e.name]);
        if (e.type === 'checkbox' || e.type === 'radio') e.checked = v.split('#')[0].split(',').includes(e.value);
        else e.value = v;
    }
}

// Saves a form to url with extra values; on success shows the message and runs done(result).
function saveForm(form, url, extra, done) {
    form.onsubmit = async ev => {
        ev.preventDefault();
        const r = await post(url, Object.assign(values(form), typeof extra === 'function' ? extra() : extra));
        if (r.Success) { msg('保存成功', true); if (done) done(r); }
    };
}

// Deletes by ID after a confirmation, then runs done().
async function del(url, id, done) {
    if (!confirm('确定删除？')) return;
    const r = await post(url, { ID: String(id) });
    if (r.Success) { msg('已删除', true); if (done) done(); }
}

function a(href, text) { return '<a href="' + esc(href) + '">' + esc(text) + '</a> '; }
function btn(onclick, text) { return '<button onclick="' + esc(onclick) + '">' + esc(text) + '</button> '; }

// The table of a statistic report: a row per Y title (Model rows by keycode), a column per value of the X titles.
function crossTable(el, r) {
    const rows = r.Model || [];
    const cols = rows.length ? Object.keys(rows[0]).filter(k => k !== 'keycode') : [];
    const name = (list, code) => ((list || []).find(k => k.Code === code) || { Name: code }).Name;
    table(el, rows.map(row => Object.assign({}, row, { keycode: name(r.Obj2, row.keycode) })),
        [['keycode', '']].concat(cols.map(c => [c, name(r.Obj, c.substring(2))])));
}
