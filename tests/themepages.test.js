const { test, before, after } = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const { setup, until } = require('./helper');

let t;
before(async () => { t = await setup(); t.pages('A'); });
after(() => t.close());

test('ParseEditToAnchors writes page, outside and method links, and escapes what it must', async () => {
  const page = await t.open();
  const html = await page.evaluate(() => ThemePages.parseEditToAnchors(
    '((Home = home)) ((docs = www.example.org)) ((run = method: Pages.Ev)) ((x = javascript:void 0)) ((q = http://e.org/"<>))'));
  assert.strictEqual(html, '<a class="UserLink" href="master.html?page=home">Home</a> '
    + '<a class="UserLink" href="http://www.example.org" target="_blank">docs</a> '
    + '<a class="UserLink" href="javascript:Master.DoMethod(\'Pages.Ev\');">run</a> '
    + '<a class="UserLink" href="" target="_blank">x</a> '
    + '<a class="UserLink" href="http://e.org/&quot;&lt;&gt;" target="_blank">q</a>');
  await page.evaluate(h => $('body').append(h), html);
  await page.click('text=run');
  await page.waitForSelector('#PageManager');
});

test('ParseAnchorsToEdit turns the anchors back into markup', async () => {
  const page = await t.open();
  assert.strictEqual(await page.evaluate(() => ThemePages.parseAnchorsToEdit(ThemePages.parseEditToAnchors(
    '((Home = home)) ((docs = www.example.org)) ((run = method: Pages.Ev)) ((q = http://e.org/?a=1&b="<>))'))),
  '(( Home = Home )) (( docs = http://www.example.org )) (( run = method:Pages.Ev )) (( q = http://e.org/?a=1&b="<> ))');
});

test('SmartUrl, UnSmartUrl, IsCurateUrl and LocalUrl; an unknown name triggers BadUrl', async () => {
  const page = await t.open();
  assert.deepStrictEqual(await page.evaluate(() => {
    let bad = [];
    $(document).bind('BadUrl', (e, url) => bad.push(url));
    return [ThemePages.SmartUrl('www.a.org'), ThemePages.SmartUrl('base: x/y'), ThemePages.SmartUrl('https://a.org'),
      ThemePages.SmartUrl('b.png'), ThemePages.SmartUrl('A'), ThemePages.SmartUrl('nope'), bad,
      ThemePages.UnSmartUrl('master.html?page=A'), ThemePages.UnSmartUrl('master.html'), ThemePages.UnSmartUrl('b.png'),
      ThemePages.IsCurateUrl('master.html?page=A'), ThemePages.IsCurateUrl('http://a.org/master.html'),
      ThemePages.localUrl(location.origin + '/data/x.png'), ThemePages.localUrl('http://a.org/x.png'), ThemePages.localUrl('x.png')];
  }), ['http://www.a.org', 'x/y', 'https://a.org', 'b.png', 'master.html?page=A', 'nope', ['nope'],
    'Face A', 'Home', 'b.png', true, false, 'data/x.png', null, 'x.png']);
});

test('ReloadPage drops the query, or reloads', async () => {
  const page = await t.open('?page=A');
  await Promise.all([page.waitForURL(/master\.html$/), page.evaluate(() => ThemePages.reloadPage())]);
  await page.evaluate(() => window.stay = 1);
  await page.evaluate(() => ThemePages.reloadPage());
  await page.waitForFunction(() => !window.stay);
});

test('RebuildPackageEv has master.php rebuild the package, then reloads', async () => {
  fs.rmSync(`${__dirname}/../site/Scripts/master.js`, { force: true });
  const page = await t.open('?page=A');
  await Promise.all([page.waitForURL(/master\.html$/), page.evaluate(() => ThemePages.rebuildPackageEv())]);
  assert.match(fs.readFileSync(`${__dirname}/../site/Scripts/master.js`, 'utf8'), /ss\.ns\('Awaiter'\)[\s\S]*class Master /);
});

test('ToPublished and ToPublishedHome stop curating and go to the published page', async () => {
  const page = await t.open('?page=A');
  await page.evaluate(() => ThemePages.toPublished());
  await page.waitForURL(/\/pages\/A\.html$/);
  await page.goto(t.site + 'master.html');
  assert.strictEqual(await page.evaluate(() => localStorage['Theme/Curating']), 'false');
  await page.evaluate(() => ThemePages.toPublishedHome());
  await page.waitForURL(/\/pages\/home\.html$/);
});

test('CurrentPage and IsAdmin; IsAdmin while no page list is loaded', async () => {
  const admin = await t.open('?page=admin');
  await admin.waitForFunction(() => ThemePages.pages);
  assert.deepStrictEqual(await admin.evaluate(() => [ThemePages.currentPage.Face, ThemePages.isAdmin]), ['Admin', true]);
  const a = await t.open('?page=A');
  await a.waitForFunction(() => ThemePages.pages);
  assert.deepStrictEqual(await a.evaluate(() => [ThemePages.currentPage.Face, ThemePages.isAdmin]), ['Face A', false]);
  assert.strictEqual(await a.evaluate(() => { ThemePages.pages = null; return ThemePages.isAdmin; }), true);
});

test('ConsumeDevRefresh gives true once after SetDevRefresh, then false', async () => {
  const page = await t.open();
  assert.deepStrictEqual(await page.evaluate(() => {
    ThemePages.setDevRefresh();
    return [ThemePages.consumeDevRefresh, ThemePages.consumeDevRefresh];
  }), [true, false]);
});

test('the version check reports out of date only when the scripts on the server are newer', async () => {
  const current = await t.open(), old = await t.open('', () => Object.defineProperty(window, 'ScriptVersion', { value: 0 }));
  await until(() => current.logs.some(l => /^Script modified delta = -/.test(l)) && old.logs.some(l => /^Software out of date/.test(l)));
  assert.ok(!current.logs.some(l => /out of date/.test(l)));
});
