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

// The one record that a Fetch... action answers for an ID, or an empty object when it finds none.
async function one(url, id) {
    const r = await post(url, { ID: id });
    return r.Success ? r.Data[0] : {};
}

function esc(v) { return v == null ? '' : String(v).replace(/[&<>"]/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' })[c]); }

// A table of rows; cols is [[key, title], ...]; links(row) returns extra HTML for the last cell.
function table(el, rows, cols, links) {
    let h = '<table><tr>' + cols.map(c => '<th>' + esc(c[1]) + '</th>').join('') + (links ? '<th></th>' : '') + '</tr>';
    for (const row of rows || []) {
        h += '<tr>' + cols.map(c => '<td>' + esc(row[c[0]]) + '</td>').join('') + (links ? '<td>' + links(row) + '</td>' : '') + '</tr>';
    }
    el.innerHTML = h + '</table>';
}

// A paged list from a Result<T>: body (or what body() returns) gets PAGEINDEX and KEYWORD;
// shape(r) may give the rows and columns of an answer that is not a plain Result<T>.
async function list(el, url, body, cols, links, shape) {
    let page = 1;
    const pager = document.createElement('div');
    const grid = document.createElement('div');
    pager.innerHTML = '<input placeholder="关键字"> <button>查询</button> <button>上一页</button> <span></span> <button>下一页</button>';
    el.append(pager, grid);
    const [kw, find, prev, info, next] = pager.children;
    async function load() {
        const r = await post(url, Object.assign({}, typeof body === 'function' ? body() : body, { PAGEINDEX: String(page), KEYWORD: kw.value }));
        const s = shape ? shape(r) : { rows: r.Data, cols: cols };
        table(grid, s.rows, s.cols, links);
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

function q(name) { return new URLSearchParams(location.search).get(name) || ''; }

// Inputs for FetchData's FormField list by CONTROLTYPE: 2 textarea, 3 dictionary, 4/5 files, 8 date (MM/dd/yyyy as yyyy-MM-dd), 7/9 "name#id", else text.
function formFields(el, fields, readonly) {
    el.innerHTML = fields.map(f => {
        const v = f.FIELDVALUE || '', ro = readonly ? ' disabled' : '', req = f.REQUIRED ? ' required' : '';
        const name = ' name="' + esc(f.FIELDCODE) + '"' + ro + req;
        let input;
        if (f.CONTROLTYPE == 2) input = '<textarea' + name + '>' + esc(v) + '</textarea>';
        else if (f.CONTROLTYPE == 3) input = '<select' + name + '><option value=""></option>' + (f.KEYS || []).map(k => '<option value="' + esc(k.Code) + '"' + (k.Code == v ? ' selected' : '') + '>' + esc(k.Name) + '</option>').join('') + '</select>';
        else if (f.CONTROLTYPE == 4 || f.CONTROLTYPE == 5) input = '<input type="hidden"' + name + ' value="' + esc(v) + '">'
            + (f.KEYS || []).map(k => a('/Affix/Download?fileGuid=' + k.Code, k.Name.split('#')[1])).join('')
            + (readonly ? '' : '<input type="file" onchange="upload(this, \'' + esc(f.FIELDCODE) + '\')">');
        else if (f.CONTROLTYPE == 8) input = '<input type="date"' + name + ' value="' + esc(v.replace(/^(\d+)\/(\d+)\/(\d{4}).*/, (s, m, d, y) => y + '-' + m.padStart(2, '0') + '-' + d.padStart(2, '0')).substring(0, 10)) + '">';
        else input = '<input' + name + ' value="' + esc(f.CONTROLTYPE == 7 || f.CONTROLTYPE == 9 ? v.split('#').pop() : v) + '">';
        return '<label><span>' + esc(f.FIELDNAME) + (f.REQUIRED ? ' *' : '') + '</span>' + input + '</label>';
    }).join('');
}

// Uploads a file into the attachment group held by the hidden input of a form field.
async function upload(input, code) {
    const group = input.form.elements[code];
    const data = new FormData();
    data.append('file', input.files[0]);
    data.append('issmall', '1');
    data.append('affixguid', group.value);
    const r = await (await fetch('/Affix/Upload', { method: 'POST', body: data })).json();
    if (r.id) { group.value = r.affixguid; msg('已上传 ' + r.origname, true); }
    return r;
}

// The flow chart of a record: each node with its state, then the history.
async function flowChart(el, rptid, id) {
    const r = await post('/Flow/FetchFlowChartDS', { RPTID: String(rptid), ID: String(id) });
    if (!r.Success) return;
    const cols = [['NODENAME', '节点'], ['STATUS', '状态'], ['ACTORNAME', '处理人'], ['OPINION', '意见'], ['ACTTIME', '时间']];
    el.innerHTML = '<div></div><div></div>';
    table(el.firstChild, r.Data[0].REALDS, cols);
    table(el.lastChild, r.Data[0].HISTORYDS, cols);
}
